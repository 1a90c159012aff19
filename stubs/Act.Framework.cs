// Stand-in for ACT!'s framework (ACT! is a host program that no registry serves): only the members
// Append2Field calls, plus the host's side that fills the database. It keeps everything in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Act.Framework.Contacts;
using Act.Framework.Database;
using Act.Framework.PickLists;

namespace Act.Framework
{
    public class ActFramework
    {
        public ActFramework()
        {
            Contacts = new ContactManager(this);
        }

        public ContactManager Contacts { get; }
        public FieldManager Fields { get; } = new FieldManager();
        public PickListManager PickLists { get; } = new PickListManager();
    }
}

namespace Act.Framework.Database
{
    public enum FieldDataType
    {
        Address, AnnualEvent, Character, Choice, Currency, Date, DateTime, Decimal, Email, ExtendedDate,
        Float, Image, Initials, Integer, Lookup, Memo, MemoText, Number, Phone, PickListMulti,
        PickListSingle, ShortDate, Text, Time, Uppercase, URL, WebAddress, YesNo
    }

    public enum FieldProperty { PickList, PickListID }

    /// <summary>The stand-in's database holds one kind of record: contacts, which are persons.</summary>
    public enum RecordType { Person, Contact }

    public class FieldDescriptor
    {
        public FieldDescriptor(string name, string columnName, FieldDataType type)
        {
            Name = name;
            ColumnName = columnName;
            ACTFieldType = type;
        }

        public string Name { get; }
        public string ColumnName { get; }
        public FieldDataType ACTFieldType { get; }
        public bool IsReadOnly { get; set; }
        public Hashtable Attributes { get; } = new Hashtable();
    }

    public class PickListAttribute
    {
        public PickListAttribute(int pickListID)
        {
            PickListID = pickListID;
        }

        public int PickListID { get; }
    }

    /// <summary>The contact fields of the database; the host adds them.</summary>
    public class FieldManager : List<FieldDescriptor>
    {
        public FieldDescriptor[] GetFields(RecordType recordType) => ToArray();
    }
}

namespace Act.Framework.PickLists
{
    public class PickListItem
    {
        public PickListItem(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    public class PickList
    {
        public PickList(params string[] values)
        {
            Items = values.Select(value => new PickListItem(value)).ToList();
        }

        public List<PickListItem> Items { get; }
    }

    /// <summary>The database's pick lists by their ID; the host adds them.</summary>
    public class PickListManager : Dictionary<int, PickList>
    {
        public PickList GetPickList(int id) => this[id];
    }
}

namespace Act.Framework.MutableEntities
{
    /// <summary>A contact field, read and edited on a contact.</summary>
    public class MutableEntityFieldDescriptor : PropertyDescriptor
    {
        readonly FieldDescriptor field;

        public MutableEntityFieldDescriptor(FieldDescriptor field) : base(field.Name, null)
        {
            this.field = field;
        }

        public FieldDataType ACTFieldType => field.ACTFieldType;
        public string ColumnName => field.ColumnName;
        public override bool IsReadOnly => field.IsReadOnly;
        public override Type ComponentType => typeof(Contact);
        public override Type PropertyType => typeof(object);
        public override bool CanResetValue(object component) => false;
        public override void ResetValue(object component) { }
        public override bool ShouldSerializeValue(object component) => false;
        public override object GetValue(object component) => ((Contact)component).GetValue(ColumnName);
        public override void SetValue(object component, object value) => ((Contact)component).SetValue(ColumnName, value);
        public override string ToString() => Name;
    }
}

namespace Act.Framework.Contacts
{
    public class ContactManager
    {
        readonly ActFramework framework;

        internal ContactManager(ActFramework framework)
        {
            this.framework = framework;
        }

        /// <summary>Every contact in the database (the host's side).</summary>
        public List<Contact> All { get; } = new List<Contact>();

        /// <summary>Adds a new contact to the database (the host's side).</summary>
        public Contact Add()
        {
            var contact = new Contact(this);
            All.Add(contact);
            return contact;
        }

        public MutableEntities.MutableEntityFieldDescriptor[] GetMutableEntityFieldDescriptors() =>
            framework.Fields.GetFields(RecordType.Contact).Select(f => new MutableEntities.MutableEntityFieldDescriptor(f)).ToArray();
    }

    /// <summary>A contact record: edits made through its field descriptors are kept by Update.</summary>
    public class Contact
    {
        readonly ContactManager database;
        readonly Dictionary<string, object> saved = new Dictionary<string, object>();
        readonly Dictionary<string, object> edits = new Dictionary<string, object>();

        internal Contact(ContactManager database)
        {
            this.database = database;
        }

        /// <summary>The value the database holds for a column (the host's side).</summary>
        public object this[string column]
        {
            get => saved.TryGetValue(column, out object value) ? value : null;
            set => saved[column] = value;
        }

        internal object GetValue(string column) => edits.TryGetValue(column, out object value) ? value : this[column];

        internal void SetValue(string column, object value) => edits[column] = value;

        public void Update()
        {
            if (!database.All.Contains(this))
            {
                throw new InvalidOperationException("The contact is no longer in the database.");
            }
            foreach (KeyValuePair<string, object> edit in edits)
            {
                saved[edit.Key] = edit.Value;
            }
            edits.Clear();
        }
    }

    /// <summary>A lookup: some contacts of the database.</summary>
    public class ContactList : List<Contact>
    {
        public ContactList(IEnumerable<Contact> contacts) : base(contacts)
        {
        }
    }
}

/*
 * Appends a user-entered piece of text to one chosen contact field across every contact in the
 * current contact list, saving each contact as it goes. When the form loads it fills a field list
 * with the writable contact fields of certain types, and picking a field fills a second combo box
 * with suggested values. The run button stays disabled until that second box has text. Clicking it
 * asks for confirmation, then walks the list on the UI thread: it pumps messages after each step
 * so the cancel button can set a shared flag, and it asks the user what to do when a record fails.
 */
using Act.Framework;
using Act.Framework.Database;
using Act.Framework.MutableEntities;
using Act.UI;
using Localization;
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Append2Field
{
    public class AppendFieldForm : System.Windows.Forms.Form
    {


        #region Private Memebers

        /// <summary>
        /// Taken from the application state when the run button is clicked, so the run uses the
        /// list as it stands at that moment.
        /// </summary>
        Act.Framework.Contacts.ContactList _CurrentContactList;

        /// <summary>
        /// Assigned in the Load handler, not the constructor, so the click handlers depend on the
        /// form having been shown first.
        /// </summary>
        ActApplication _ActApplication;
        /// <summary>
        /// Shared between the cancel handler and the update loop; the loop only sees it change
        /// because it calls Application.DoEvents.
        /// </summary>
        bool _IsCancel = false;

        System.ComponentModel.IContainer components;
        System.Windows.Forms.ComboBox cb_EntityFields;
        System.Windows.Forms.ComboBox cb_Condition;
        System.Windows.Forms.Label label1;
        System.Windows.Forms.Button btnAction;
        System.Windows.Forms.Label lbl_Total;
        System.Windows.Forms.Label lbl_Remaining;
        System.Windows.Forms.Button btnCancel;
        System.Windows.Forms.ProgressBar _ProgressBar;

        #endregion

        #region Constructor

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AppendFieldForm()
        {
            // Builds the controls and wires their events; no Act data is read until Load.
            InitializeComponent();
        }

        #endregion

        #region Event Handlers

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Only raises the flag. The running loop reads it before processing the next contact
            // and asks for confirmation there.
            _IsCancel = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btnAction_Click(object sender, EventArgs e)
        {
            string value;

            // The count shown in the confirmation text and the progress maximum both come from
            // this list. For example, 40 contacts give a maximum of 40.
            _CurrentContactList = _ActApplication.ApplicationState.CurrentContactList;

            if (MessageBox.Show(string.Format(LocalizedStrings.GetConfirmUpdateText(), _CurrentContactList.Count), LocalizedStrings.GetPluginName(), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // The text is read once, so edits made during the run do not change what is
                // appended.
                value = cb_Condition.Text;
                _IsCancel = false;
                this.SetProgressbarVisible();
                _ProgressBar.Maximum = _CurrentContactList.Count;
                MutableEntityFieldDescriptor fieldDescriptor = (MutableEntityFieldDescriptor)cb_EntityFields.SelectedItem;

                foreach (Act.Framework.Contacts.Contact data in _CurrentContactList)
                {
                    try
                    {
                        // The progress value goes up before the contact is handled. With Maximum
                        // equal to Count, the last contact brings it exactly to the maximum.
                        _ProgressBar.Value = _ProgressBar.Value + 1;
                        // Lets queued UI events run, including the cancel button's click, because
                        // this loop blocks the UI thread.
                        Application.DoEvents();

                        if (_IsCancel)
                        {
                            // If the user answers Yes, the loop stops. Contacts already processed
                            // keep their saved changes, because each one was updated on its own.
                            if (MessageBox.Show(LocalizedStrings.GetConfirmCancelText(), LocalizedStrings.GetPluginName(), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                            {
                                this.SetProgressbarDefault();
                                return;
                            }
                            // If the user answers No, the flag is cleared and the current contact
                            // is still processed.
                            _IsCancel = false;
                        }

                        this.UpDateCurrentRecord(value, fieldDescriptor, data);  
                    }
                    catch (Exception exception)
                    {
                        // The localized text, an English prompt and the exception message are
                        // joined into one message. Yes stops the run. No skips this contact and
                        // moves on to the next.
                        if (MessageBox.Show(LocalizedStrings.GetRecordErrorText() + "Record error! Do you want to cancel? " + exception.Message, LocalizedStrings.GetPluginName(), MessageBoxButtons.YesNo, MessageBoxIcon.Hand) == DialogResult.Yes)
                        {
                            this.SetProgressbarDefault();
                            return;
                        }
                    }
                }

                MessageBox.Show(LocalizedStrings.GetChangesSavedText(), LocalizedStrings.GetPluginName(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                // The form closes only after a full pass. A cancelled run instead returns the
                // buttons to their idle state and leaves the form open.
                this.Close();
            }
               
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpDateCurrentRecord(string stringValue, MutableEntityFieldDescriptor fieldDescriptorContact, Act.Framework.Contacts.Contact contact)
        {
            // The new value is the field's current text followed by the entered text. For example,
            // "Sales" plus " West" gives "Sales West". A null field counts as "", so only the
            // entered text is stored.
            stringValue = this.GetStringValue(fieldDescriptorContact.GetValue(contact)) + stringValue;
            switch (fieldDescriptorContact.ACTFieldType)
            {
                case FieldDataType.Float:
                case FieldDataType.Currency:
                {
                    // Parses the joined string, so "12" followed by "5" becomes 125. Text that
                    // cannot be parsed throws here, and the exception reaches the loop's error
                    // prompt.
                    decimal fieldValue = Convert.ToDecimal(stringValue);
                    this.SetFieldValue(fieldDescriptorContact, contact, fieldValue);
                    break;
                }
                
                case FieldDataType.Integer:
                {
                    int intValue = Convert.ToInt32(stringValue);
                    this.SetFieldValue(fieldDescriptorContact, contact, intValue);
                    break;
                }
                
                case FieldDataType.YesNo:
                {
                    // Only a joined result of exactly "YES" (case-insensitive) sets true. For
                    // example, an existing "NO" followed by "YES" gives "NOYES", which becomes
                    // false.
                    if ("YES".Equals(stringValue.ToUpper()))
                    {
                        this.SetFieldValue(fieldDescriptorContact, contact, true);
                    }
                    else
                    {
                        this.SetFieldValue(fieldDescriptorContact, contact, false);
                    }
                    break;
                }
                
                case FieldDataType.Text:
                case FieldDataType.Choice:
                case FieldDataType.WebAddress:
                case FieldDataType.MemoText:
                case FieldDataType.Lookup:
                case FieldDataType.Image:
                case FieldDataType.PickListMulti:
                case FieldDataType.PickListSingle:
                {
                    this.SetFieldValue(fieldDescriptorContact, contact, stringValue);
                    break;
                }
                case FieldDataType.DateTime:
                case FieldDataType.ShortDate:
                case FieldDataType.Time:
                case FieldDataType.ExtendedDate:
                {
                    DateTime time = DateTime.Parse(stringValue);
                    this.SetFieldValue(fieldDescriptorContact, contact, time);
                    break;
                }
                default:
                {
                    break;
                }
            }
            // Saves the contact whichever case ran, including the default one, which sets nothing.
            contact.Update();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetProgressbarVisible()
        {
            _ProgressBar.Visible = true;
            btnAction.Visible = false;
            // Resets the value here because a cancelled run leaves the bar at its last position.
            _ProgressBar.Value = 0;
            btnCancel.Visible = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetProgressbarDefault()
        {
            btnAction.Visible = true;
            btnCancel.Visible = false;
            _ProgressBar.Visible = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AppendFieldForm_Load(object sender, EventArgs e)
        {
            this.Text = LocalizedStrings.GetPluginName();
            _ActApplication = ActApplication.Instance;

            // Read-only fields are skipped. Only Text, PickListSingle, Choice, WebAddress,
            // MemoText, Lookup and Image fields are offered.
            foreach (MutableEntityFieldDescriptor fieldDescriptorContact in _ActApplication.ActFramework.Contacts.GetMutableEntityFieldDescriptors())
            {
                if (fieldDescriptorContact.IsReadOnly)
                {
                    continue;
                }

                if (fieldDescriptorContact.ACTFieldType == FieldDataType.Text)
                {
                    cb_EntityFields.Items.Add(fieldDescriptorContact);
                }
                else
                    if (fieldDescriptorContact.ACTFieldType == FieldDataType.PickListSingle)
                    {
                        cb_EntityFields.Items.Add(fieldDescriptorContact);
                    }
                    else
                        if (fieldDescriptorContact.ACTFieldType == FieldDataType.Choice)
                        {
                            cb_EntityFields.Items.Add(fieldDescriptorContact);
                        }
                        else
                            if (fieldDescriptorContact.ACTFieldType == FieldDataType.WebAddress)
                            {
                                cb_EntityFields.Items.Add(fieldDescriptorContact);
                            }
                            else
                                if (fieldDescriptorContact.ACTFieldType == FieldDataType.MemoText)
                                {
                                    cb_EntityFields.Items.Add(fieldDescriptorContact);
                                }
                                else
                                    if (fieldDescriptorContact.ACTFieldType == FieldDataType.Lookup)
                                    {
                                        cb_EntityFields.Items.Add(fieldDescriptorContact);
                                    }
                                    else
                                        if (fieldDescriptorContact.ACTFieldType == FieldDataType.Image)
                                        {
                                            cb_EntityFields.Items.Add(fieldDescriptorContact);
                                        }
            }

            // Setting the index raises SelectedIndexChanged, which fills the suggestion list for
            // the first field. Because the list is sorted, that is the first field in sorted
            // order.
            cb_EntityFields.SelectedIndex = 0;
            // The button stays disabled until cb_Condition_TextChanged sees non-empty text.
            btnAction.Enabled = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void cb_EntityFields_SelectedIndexChanged(object sender, EventArgs e)
        {
            MutableEntityFieldDescriptor fieldDescriptorContact = (MutableEntityFieldDescriptor)cb_EntityFields.SelectedItem;
            // Clears old suggestions so that values from the previously chosen field do not
            // remain. MemoText fields match no case below, so they get no suggestions.
            cb_Condition.Items.Clear();
            switch (fieldDescriptorContact.ACTFieldType)
            {
                case FieldDataType.YesNo:
                    {
                        cb_Condition.Items.Add("YES");
                        cb_Condition.Items.Add("NO");
                        break;
                    }

                case FieldDataType.Text:
                case FieldDataType.Choice:
                case FieldDataType.WebAddress:
                case FieldDataType.Lookup:
                case FieldDataType.Image:
                case FieldDataType.PickListSingle:
                    {
                        try
                        {
                            foreach (FieldDescriptor descriptor in
                                     _ActApplication.ActFramework.Fields.GetFields(RecordType.Person))
                            {
                                // Matches the contact field to its Person field definition by
                                // column name and stops at the first match.
                                if (descriptor.ColumnName == fieldDescriptorContact.ColumnName)
                                {
                                    // Only pick-list fields add suggestions. Each item's value is
                                    // added as text, and the user can still type any value.
                                    if (descriptor.Attributes.Contains(FieldProperty.PickList))
                                    {
                                        PickListAttribute attributes =
                                            (PickListAttribute)descriptor.Attributes[FieldProperty.PickList];
                                        foreach (Act.Framework.PickLists.PickListItem item in _ActApplication
                                                     .ActFramework.PickLists.GetPickList(attributes.PickListID).Items)
                                        {
                                            cb_Condition.Items.Add(item.Value.ToString());
                                        }
                                    }
                                    break;
                                }
                            }
                        }
                        catch
                        { 
                            
                        }

                        // Any error while reading the definitions or the pick list is swallowed,
                        // so the suggestion list may simply stay partial or empty.
                        break;
                    }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void cb_Condition_TextChanged(object sender, EventArgs e)
        {
            // Whitespace counts as text, so a single space enables the run button.
            if (String.IsNullOrEmpty(cb_Condition.Text))
            {
                btnAction.Enabled = false;
            }
            else
            {
                btnAction.Enabled = true;
            }
        }

        #endregion

        /// <summary>
        /// Turns a field value into text for concatenation, with null mapped to "".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetStringValue(object o)
        {
            if (o != null)
            {
                return o.ToString();
            }
            return "";
        }

        /// <summary>
        /// Disposes the component container only when called from Dispose(), not from a finalizer,
        /// and only if the container was set.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the controls, applies their layout and text from the form's resources under the
        /// names used below, and wires each event handler. The field list uses DropDownList so only
        /// listed fields can be chosen. The suggestion box allows free typing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(typeof(AppendFieldForm));
            cb_EntityFields = new System.Windows.Forms.ComboBox();
            cb_Condition = new System.Windows.Forms.ComboBox();
            label1 = new System.Windows.Forms.Label();
            btnAction = new System.Windows.Forms.Button();
            lbl_Total = new System.Windows.Forms.Label();
            lbl_Remaining = new System.Windows.Forms.Label();
            btnCancel = new System.Windows.Forms.Button();
            _ProgressBar = new System.Windows.Forms.ProgressBar();
            SuspendLayout();
            // 
            // ComboBox
            // 
            cb_EntityFields.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            cb_EntityFields.FormattingEnabled = true;
            resources.ApplyResources(cb_EntityFields, "ComboBox");
            cb_EntityFields.Name = "ComboBox";
            cb_EntityFields.Sorted = true;
            cb_EntityFields.SelectedIndexChanged += new System.EventHandler(this.cb_EntityFields_SelectedIndexChanged);
            // 
            // _Condition
            // 
            cb_Condition.FormattingEnabled = true;
            resources.ApplyResources(cb_Condition, "_Condition");
            cb_Condition.Name = "_Condition";
            cb_Condition.TextChanged += new System.EventHandler(this.cb_Condition_TextChanged);
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            // 
            // lbl_Total
            // 
            resources.ApplyResources(lbl_Total, "lbl_Total");
            lbl_Total.Name = "lbl_Total";
            // 
            // lbl_Remaining
            // 
            resources.ApplyResources(lbl_Remaining, "lbl_Remaining");
            lbl_Remaining.Name = "lbl_Remaining";
            // 
            // btnAction
            // 
            resources.ApplyResources(btnAction, "btnAction");
            btnAction.Name = "btnAction";
            btnAction.UseVisualStyleBackColor = true;
            btnAction.Click += new System.EventHandler(this.btnAction_Click);
            // 
            // btnCancel
            // 
            resources.ApplyResources(btnCancel, "btnCancel");
            btnCancel.Name = "btnCancel";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // progressBar
            // 
            resources.ApplyResources(_ProgressBar, "progressBar");
            _ProgressBar.Name = "progressBar";
            // 
            // AppendFieldForm
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(lbl_Remaining);
            Controls.Add(lbl_Total);
            Controls.Add(btnAction);
            Controls.Add(label1);
            Controls.Add(cb_Condition);
            Controls.Add(cb_EntityFields);
            Controls.Add(btnCancel);
            Controls.Add(_ProgressBar);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "AppendFieldForm";
            Load += new System.EventHandler(this.AppendFieldForm_Load);
            ResumeLayout(false);
            PerformLayout();

        }

        #region Methods

        /// <summary>
        /// Writes the value through the PropertyDescriptor's SetValue on the contact. Persisting it
        /// is left to the contact.Update call in UpDateCurrentRecord.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetFieldValue(PropertyDescriptor fieldDescriptorContact, Act.Framework.Contacts.Contact contactRef, object fieldValue)
        {
            fieldDescriptorContact.SetValue(contactRef, fieldValue);
        }

        #endregion
    }
}

// Plays ACT!'s part with the stand-in from stubs/: loads the plugin, logs on, shows the contact list,
// prints the Tools menu, clicks the plugin's command and, once its dialog closes, prints the contacts.
using System;
using System.Linq;
using Act.Framework;
using Act.Framework.Contacts;
using Act.Framework.Database;
using Act.Framework.PickLists;
using Act.UI;
using Act.UI.Core;
using Append2Field;

public static class Program
{
    /// <summary>
    /// Column names as CreateAct defines them; the final loop prints each contact's saved value for
    /// each of them.
    /// </summary>
    static readonly string[] Columns = { "FIRSTNAME", "COMPANY", "CITY", "RECORDMANAGER", "AGE" };

    [STAThread]
    public static void Main()
    {
        ActApplication act = CreateAct();
        var plugin = new ActPlugin();
        // OnLoad has to come before Logon: the tests show the plugin's button appears under Tools
        // only when a logon follows the load.
        plugin.OnLoad(act);
        act.Logon();
        // Showing a contact list view makes the plugin's button visible; the tests show it is
        // visible on contact views only.
        act.ShowView(new ContactListView());

        // The menu bar is found by its dictionary key, then Tools by its command through the
        // collection indexer, which also searches submenus and gives null when nothing matches.
        CommandBarControl menu = act.Explorer.CommandBarCollection["MenuBar"].ControlCollection["Tools"];
        foreach (CommandBarControl item in menu.ControlCollection)
        {
            Console.WriteLine($"Tools menu: \"{item.Text}\" ({(item.IsVisible ? "visible" : "hidden")})");
        }
        act.ExecuteCommand(menu.ControlCollection.Last().Command);

        // All is every contact in the database, Dan included, so the output also shows that
        // contacts outside the lookup keep their values.
        foreach (Contact contact in act.ActFramework.Contacts.All)
        {
            Console.WriteLine(string.Join(" | ", Columns.Select(column => $"{column}={contact[column]}")));
        }
        // Logoff raises BeforeLogoff while the plugin is still loaded; unloading comes after.
        act.Logoff();
        plugin.OnUnLoad();
    }

    /// <summary>ACT! with four contacts, the first three of them in the current lookup.</summary>
    public static ActApplication CreateAct()
    {
        var framework = new ActFramework();
        var city = new FieldDescriptor("City", "CITY", FieldDataType.PickListSingle);
        // The attribute's ID 1 is the key that the City pick list is stored under on the next
        // line.
        city.Attributes[FieldProperty.PickList] = new PickListAttribute(1);
        framework.PickLists.Add(1, new PickList("Berlin", "Paris", "Rome"));
        // Record Manager is read-only and Age is an integer; the tests expect the dialog to offer
        // neither of them.
        framework.Fields.AddRange(new[]
        {
            new FieldDescriptor("First Name", "FIRSTNAME", FieldDataType.Text),
            new FieldDescriptor("Company", "COMPANY", FieldDataType.Text),
            city,
            new FieldDescriptor("Record Manager", "RECORDMANAGER", FieldDataType.Text) { IsReadOnly = true },
            new FieldDescriptor("Age", "AGE", FieldDataType.Integer),
        });
        AddContact(framework, "Ann", "Acme", "Berlin", 34);
        // Ben has no company and no city, so appending to either gives him the appended text
        // alone, e.g. " Ltd".
        AddContact(framework, "Ben", null, null, 41);
        AddContact(framework, "Cara", "Globex", "Paris", null);
        AddContact(framework, "Dan", "Initech", "Rome", 29);

        var act = new ActApplication(framework);
        // The current lookup is Ann, Ben and Cara, the first three in the order they were added;
        // Dan stays outside it.
        act.ApplicationState.CurrentContactList = new ContactList(framework.Contacts.All.Take(3));
        return act;
    }

    /// <summary>
    /// Writes through the host-side indexer straight into the saved values, so no Update call is
    /// needed.
    /// </summary>
    static void AddContact(ActFramework framework, string firstName, string company, string city, int? age)
    {
        Contact contact = framework.Contacts.Add();
        contact["FIRSTNAME"] = firstName;
        contact["COMPANY"] = company;
        contact["CITY"] = city;
        contact["RECORDMANAGER"] = "Chris";
        contact["AGE"] = age;
    }
}

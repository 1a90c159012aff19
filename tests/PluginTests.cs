using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Act.Framework.Contacts;
using Act.UI;
using Act.UI.Core;
using Append2Field;
using Xunit;
using static System.Windows.Forms.DialogResult;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test runs the plugin as ACT! joins it, on the example's contacts: Ann, Ben (no company) and
// Cara are in the current lookup, Dan is not.
public class PluginTests
{
    /// <summary>
    /// The same text as StringTable's entry 0.
    /// </summary>
    const string Command = "Tools/AppendToField";
    /// <summary>
    /// An empty list, so the cancel button is never clicked.
    /// </summary>
    static readonly int[] NoCancel = { };
    readonly ActApplication act = Program.CreateAct();
    /// <summary>
    /// closed is set only by a close during the action click; actionShown is read after that click
    /// returns.
    /// </summary>
    bool closed, actionShown;

    public PluginTests()
    {
        // Loads without logging on, so each test chooses when logon happens; Load_HooksTheLogon
        // depends on this.
        new ActPlugin().OnLoad(act);
    }

    CommandBarControl Tools => act.Explorer.CommandBarCollection["MenuBar"].ControlCollection["Tools"];

    /// <summary>
    /// Reads saved values only, in database order and with Dan included, so edits a contact never
    /// passed to Update do not show here.
    /// </summary>
    IEnumerable<object> Companies => act.ActFramework.Contacts.All.Select(contact => contact["COMPANY"]);

    /// <summary>Logs on and clicks the plugin's command; once its dialog shows, works it, then closes it.</summary>
    void WithDialog(Action<Form> work)
    {
        // Logs on first so that the plugin's logon work has run before its command is clicked.
        act.Logon();
        Exception failure = null;
        // A Windows Forms timer ticks on the UI thread, so its ticks run inside the modal dialog's
        // message loop while ExecuteCommand is still blocked.
        var timer = new Timer { Interval = 10 };
        timer.Tick += (s, e) =>
        {
            Form dialog = Application.OpenForms.OfType<AppendFieldForm>().FirstOrDefault();
            if (dialog == null) return;
            // Stopped before the work, because the work can open message boxes whose loops would
            // tick the timer again and run the work a second time.
            timer.Stop();
            // An exception is caught here inside the message loop and rethrown once ExecuteCommand
            // has returned, so assertion failures reach the test.
            try { work(dialog); } catch (Exception ex) { failure = ex; }
            // Closing ends the modal loop, which lets ExecuteCommand return.
            dialog.Close();
        };
        timer.Start();
        act.ExecuteCommand(Command);
        timer.Dispose();
        if (failure != null) throw failure;
    }

    /// <summary>Picks the field, types the value and presses the action button; answers each message box
    /// in turn, clicking the dialog's cancel button once the boxes counted in cancelAfter have closed.
    /// Returns the boxes' texts; notes whether the run closed the dialog or showed its action again.</summary>
    List<string> Append(string field, string value, int[] cancelAfter, params DialogResult[] answers)
    {
        var asked = new List<string>();
        WithDialog(dialog =>
        {
            var fields = (ComboBox)dialog.Controls["ComboBox"];
            // FindStringExact gives -1 for a name that is not listed, which leaves no field
            // selected.
            fields.SelectedIndex = fields.FindStringExact(field);
            dialog.Controls["_Condition"].Text = value;
            // The box answered last, so that later ticks before it closes do not record it again.
            Form last = null;
            var answerer = new Timer { Interval = 10 };
            answerer.Tick += (s, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                if (box == null || box == last) return;
                last = box;
                // The box's text is read through a non-public field of the message box form.
                asked.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                // Cancel is clicked once this box's window is gone; BeginInvoke queues the click
                // so it runs later, while the append is still going. With cancelAfter {1, 2} and
                // answers Yes, No, Yes, the tests expect only Ann's company to change.
                if (cancelAfter.Contains(asked.Count))
                    box.HandleDestroyed += (s2, e2) => dialog.BeginInvoke((Action)((Button)dialog.Controls["btnCancel"]).PerformClick);
                // Boxes beyond the given answers get Cancel; setting DialogResult closes the modal
                // box.
                box.DialogResult = asked.Count <= answers.Length ? answers[asked.Count - 1] : Cancel;
            };
            answerer.Start();
            // The handler is attached only around the action click, so the close made by
            // WithDialog does not set closed.
            FormClosedEventHandler onClosed = (s2, e2) => closed = true;
            dialog.FormClosed += onClosed;
            ((Button)dialog.Controls["btnAction"]).PerformClick();
            dialog.FormClosed -= onClosed;
            answerer.Dispose();
            // True when the run left the dialog ready for another action rather than closing it.
            actionShown = dialog.Controls["btnAction"].Visible && !dialog.Controls["btnCancel"].Visible;
        });
        return asked;
    }

    [Fact]
    public void Load_HooksTheLogon()
    {
        // Before logon the plugin has added nothing under Tools.
        Assert.Null(Tools.ControlCollection[Command]);
        act.Logon();
        Assert.NotNull(Tools.ControlCollection[Command]);
    }

    [Fact]
    public void Logon_AddsOneTextOnlyButtonUnderTools_EvenTheSecondTime()
    {
        act.Logon();
        act.Logon();
        // A second logon must not add a second button.
        var button = (CommandBarButton)Assert.Single(Tools.ControlCollection);
        Assert.Equal(Command, button.Command);
        Assert.Equal("Append to Field Value Plugin", button.Text);
        Assert.Equal(CommandBarControl.ItemDisplayStyle.TextOnly, button.DisplayStyle);
        act.ShowView(new object());
        Assert.False(button.IsVisible);
    }

    [Fact]
    public void ViewChange_ShowsTheButtonOnContactViewsOnly()
    {
        act.Logon();
        CommandBarControl button = Tools.ControlCollection[Command];
        act.ShowView(new object());
        Assert.False(button.IsVisible);
        act.ShowView(new ContactListView());
        Assert.True(button.IsVisible);
        act.ShowView(new object());
        act.ShowView(new ContactDetailView());
        Assert.True(button.IsVisible);
    }

    [Fact]
    public void CommandClick_OpensTheDialogModally()
    {
        bool modal = false;
        WithDialog(dialog => modal = dialog.Modal);
        Assert.True(modal);
    }

    [Fact]
    public void DialogOpens_TitledWithTheWritableFieldsOfItsTypesSorted_ActionOff()
    {
        WithDialog(dialog =>
        {
            var fields = (ComboBox)dialog.Controls["ComboBox"];
            Assert.Equal("Append to Field Value Plugin", dialog.Text);
            // The test expects Age and the read-only Record Manager to be left out, and the rest
            // in alphabetical order.
            Assert.Equal(new[] { "City", "Company", "First Name" }, fields.Items.Cast<object>().Select(fields.GetItemText));
            Assert.Equal(0, fields.SelectedIndex);
            Assert.False(dialog.Controls["btnAction"].Enabled);
        });
    }

    [Fact]
    public void FieldChoice_OffersThePickListOfTheFieldOnly()
    {
        WithDialog(dialog =>
        {
            var fields = (ComboBox)dialog.Controls["ComboBox"];
            var values = (ComboBox)dialog.Controls["_Condition"];
            // City is selected when the dialog opens, so its pick list is offered at once.
            Assert.Equal(new[] { "Berlin", "Paris", "Rome" }, values.Items.Cast<string>());
            fields.SelectedIndex = fields.FindStringExact("Company");
            Assert.Empty(values.Items);
        });
    }

    [Fact]
    public void Value_TurnsTheActionOnWhileNotEmpty()
    {
        WithDialog(dialog =>
        {
            dialog.Controls["_Condition"].Text = "x";
            Assert.True(dialog.Controls["btnAction"].Enabled);
            dialog.Controls["_Condition"].Text = "";
            Assert.False(dialog.Controls["btnAction"].Enabled);
        });
    }

    [Fact]
    public void Append_SavesTheValueAfterEachLookupContactsOwn()
    {
        List<string> asked = Append("Company", " Ltd", NoCancel, Yes, OK);
        // Ben's empty company becomes " Ltd", and Dan, who is outside the lookup, keeps "Initech".
        Assert.Equal(new object[] { "Acme Ltd", " Ltd", "Globex Ltd", "Initech" }, Companies);
        Assert.Equal(new[] { "Are you sure you want to update the 3 contacts in this contact list?",
            "Changes Saved You can now close this window." }, asked);
        Assert.True(closed);
    }

    [Fact]
    public void Append_AnsweredNo_ChangesNothing()
    {
        // Answering No to the confirmation shows no further box.
        Assert.Single(Append("Company", " Ltd", NoCancel, No));
        Assert.Equal(new object[] { "Acme", null, "Globex", "Initech" }, Companies);
    }

    [Fact]
    public void CancelWhileAppending_NoGoesOn_YesStopsKeepingWhatChanged()
    {
        List<string> asked = Append("Company", "!", new[] { 1, 2 }, Yes, No, Yes);
        Assert.Equal(new object[] { "Acme!", null, "Globex", "Initech" }, Companies);
        Assert.Equal("Canceling will keep the changes already made.\n\nAre you sure you want to cancel?", asked[1]);
        Assert.True(actionShown);
    }

    [Fact]
    public void CancelAnsweredNo_DoesNotAskAgain()
    {
        // Answering No to the cancel question lets the append finish, so the three boxes are the
        // confirmation, the cancel question and the saved notice.
        List<string> asked = Append("Company", "!", new[] { 1 }, Yes, No, OK);
        Assert.Equal(3, asked.Count);
        Assert.Equal(new object[] { "Acme!", "!", "Globex!", "Initech" }, Companies);
    }

    [Fact]
    public void RecordThatFails_AsksAndNoGoesOnWithTheNext()
    {
        Contact ben = act.ActFramework.Contacts.All[1];
        act.ActFramework.Contacts.All.Remove(ben);
        List<string> asked = Append("Company", "!", NoCancel, Yes, No, OK);
        // The error text is followed by the exception's own message.
        Assert.StartsWith("There was an error processing a contact.\n\nRecord error!", asked[1]);
        Assert.Equal(new object[] { "Acme!", "Globex!", "Initech" }, Companies);
    }

    [Fact]
    public void RecordThatFails_YesStops()
    {
        act.ActFramework.Contacts.All.RemoveAt(1);
        // Yes at the error box stops the run: two boxes, and Cara's company is left unchanged.
        Assert.Equal(2, Append("Company", "!", NoCancel, Yes, Yes).Count);
        Assert.Equal(new object[] { "Acme!", "Globex", "Initech" }, Companies);
        Assert.True(actionShown);
    }
}

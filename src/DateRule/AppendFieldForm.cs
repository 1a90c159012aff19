/*
 * Appends user-typed text to one field of every contact in the current contact list of the running
 * Act application. On load the field list is filled with writable text-like contact fields.
 * Picking a field refills the value suggestions from that field's pick list, or with True/False
 * for yes/no fields. Typing a value enables the process button. Processing asks for confirmation,
 * then walks the list on the UI thread with a progress bar, pumping messages so the cancel button
 * can set a shared flag the loop polls, and saves each contact as it goes.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Act.Framework.Database;
using Act.Framework.Contacts;
using Act.UI;
using Act.Framework;
using Act.Framework.PickLists;
using Act.Framework.MutableEntities;


namespace Append2Field.DateRule
{
    /// <summary>
    /// This is the form that will show when a user executes this Developer Tools. 
    /// It allows the user to select the field of the current contact list that
    /// should have a value appended, and the value to append. 
    /// </summary>
    public class AppendFieldForm : Form
    {
        private ContactList _cl;
        private ActApplication _actApp;
        /// <summary>
        /// Set by the cancel button and polled by the processing loop between contacts; cleared at
        /// the start of each run and when the user declines to cancel.
        /// </summary>
        private bool _cancel = false;

        #region Windows Form Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.ComboBox fieldComboBox;
        private System.Windows.Forms.ComboBox valueToAppendComboBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button processButton;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.ProgressBar progressBar;

        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AppendFieldForm));
            this.fieldComboBox = new System.Windows.Forms.ComboBox();
            this.valueToAppendComboBox = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.processButton = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.cancelButton = new System.Windows.Forms.Button();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // fieldComboBox
            // 
            this.fieldComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.fieldComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.fieldComboBox, "fieldComboBox");
            this.fieldComboBox.Name = "fieldComboBox";
            this.fieldComboBox.Sorted = true;
            this.fieldComboBox.SelectedIndexChanged += new System.EventHandler(this.fieldComboBox_SelectedIndexChanged);
            // 
            // valueToAppendComboBox
            // 
            this.valueToAppendComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.valueToAppendComboBox, "valueToAppendComboBox");
            this.valueToAppendComboBox.Name = "valueToAppendComboBox";
            this.valueToAppendComboBox.TextChanged += new System.EventHandler(this.valueToAppendComboBox_TextChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // processButton
            // 
            resources.ApplyResources(this.processButton, "processButton");
            this.processButton.Name = "processButton";
            this.processButton.UseVisualStyleBackColor = true;
            this.processButton.Click += new System.EventHandler(this.processButton_Click);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // progressBar
            // 
            resources.ApplyResources(this.progressBar, "progressBar");
            this.progressBar.Name = "progressBar";
            // 
            // AppendFieldForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.processButton);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.valueToAppendComboBox);
            this.Controls.Add(this.fieldComboBox);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.progressBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AppendFieldForm";
            this.Load += new System.EventHandler(this.AppendFieldForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Initializes the auto-generated code in the Windows Form.
        /// </summary>
        public AppendFieldForm()
        {
            //Required for Windows Form Designer support
            InitializeComponent();
        }

        /// <summary>
        /// Only raises the flag; the running loop notices it after its next Application.DoEvents
        /// call, before updating the next contact.
        /// </summary>
        private void cancelButton_Click(object sender, System.EventArgs e)
        {
            _cancel = true;
        }
        /// <summary>
        /// This method will cycle through the contacts of the current contact list
        /// and append the value to the selected field of each of them.
        /// </summary>
        /// <param name="sender">The object that raised the event</param>
        /// <param name="e">The eventargs</param>
        private void processButton_Click(object sender, System.EventArgs e)
        {
            string valueToAppend;
            MutableEntityFieldDescriptor field;

            // Read when processing starts, so the run uses whatever list is current at that moment
            // rather than the one present when the form loaded.
            _cl = _actApp.ApplicationState.CurrentContactList;

            // confirm the user really wants this
            if(MessageBox.Show(string.Format("Are you sure you want to update the {0} contacts in this contact list?", _cl.Count),"Append to Field Value Plugin",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes )
            {
                return;
            }

            //get the users input
            valueToAppend = valueToAppendComboBox.Text;
            // Cleared before the loop so a cancel click left over from an earlier run does not
            // stop this one at once.
            _cancel = false;
            ShowProgress();
            // ShowProgress has already reset Value to 0, and Value is incremented once per
            // contact, so it reaches Maximum on the last contact; for example a list of 3 shows
            // 1/3, 2/3, 3/3.
            progressBar.Maximum = _cl.Count ;
            // The field is fixed for the whole run, even if the selection changes while messages
            // are pumped.
            field = (MutableEntityFieldDescriptor)fieldComboBox.SelectedItem;


            foreach(Contact c in _cl)
            {
                try
                {
                    // Incremented before the update, so a contact that then fails still counts
                    // toward progress.
                    progressBar.Value = progressBar.Value + 1;
                    // Lets queued UI events run, including a cancel button click, since the loop
                    // blocks the UI thread otherwise.
                    Application.DoEvents();
                    if (_cancel)
                    {
                        // Answering No resumes with the current contact; contacts already
                        // processed keep their changes because each one is saved on its own.
                        if (MessageBox.Show("Canceling will keep the changes already made.\n\nAre you sure you want to cancel?", "Append to Field Value Plugin",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            HideProgress();
                            return;
                        }
                        else
                        {
                            _cancel = false;
                        }
                    }
                    UpdateFieldValue(valueToAppend, field, c);

                }
                catch (System.Exception ex)
                {
                    // A parse or save error for one contact lands here; answering No skips that
                    // contact and carries on with the next.
                    if (MessageBox.Show("There was an error processing a contact.\n\nDo you want to cancel the entire operation?" + "\n\nError: " + ex.Message, "Append to Field Value Plugin",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes)
                    {
                        HideProgress();
                        return;
                    }
                }
            }
            
            // Also reached when some contacts failed and the user chose to continue past them.
            MessageBox.Show("Changes Saved You can now close this window.", "Append to Field Value Plugin", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            this.Close();
        }

        /// <summary>
        /// Shows the progress bar and the cancel button and hides the process button.
        /// </summary>
        private void ShowProgress()
        {
            progressBar.Visible = true;
            processButton.Visible = false;
            // Resetting here means HideProgress need not clear the bar for the next run.
            progressBar.Value = 0;
            cancelButton.Visible = true;
        }

        /// <summary>
        /// Hides the progress bar and the cancel button and shows the process button.
        /// </summary>
        private void HideProgress()
        {
            progressBar.Visible = false;
            processButton.Visible = true;
            cancelButton.Visible = false;
        }

        /// <summary>
        /// Turns a field value into text for concatenation: null becomes an empty string, anything
        /// else uses its ToString.
        /// </summary>
        private string NormalizeValue(object o)
        {
            if (o != null)
            {
                return o.ToString();
            }

            return "";
        }

        /// <summary>
        /// This method will append the value given to the current value of the field
        /// </summary>
        /// <param name="value">the value to append</param>
        /// <param name="field">The field descriptor to update</param>
        /// <param name="contact">The contact to update</param>
        private void UpdateFieldValue(string value, MutableEntityFieldDescriptor field, Contact contact)
        {
            // The stored value becomes the old value as text followed by the appended text; for
            // example "Smith" with " Jr" gives "Smith Jr", and a null old value gives just " Jr".
            value = NormalizeValue(field.GetValue(contact)) + value;

            switch (field.ACTFieldType)
            {
                case FieldDataType.YesNo:
                    // The combined text counts as true when it is "TRUE" or "YES" in any case, or
                    // exactly "1"; any other text stores false.
                    if (value.ToUpper().Equals("TRUE") || value.ToUpper().Equals("YES") || value.Equals("1"))
                    {
                        field.SetValue(contact, true);
                    }
                    else
                    {
                        field.SetValue(contact, false);
                    }
                    break;
                case FieldDataType.Character:
                case FieldDataType.Email:
                case FieldDataType.Initials:
                case FieldDataType.Memo:
                case FieldDataType.Phone:
                case FieldDataType.Uppercase:
                case FieldDataType.URL:
                case FieldDataType.Address:
                    // Text-like types store the combined string as is.
                    field.SetValue(contact, value);
                    break;
                case FieldDataType.Date:
                case FieldDataType.DateTime:
                case FieldDataType.AnnualEvent:
                case FieldDataType.Time:
                    // DateTime.Parse uses the current culture; text it cannot read throws
                    // FormatException, which the caller's loop catches and reports.
                    DateTime date = DateTime.Parse(value);
                    field.SetValue(contact, date);
                    break;
                case FieldDataType.Number:
                    // Throws FormatException for non-numeric text and OverflowException outside
                    // the int range; both are caught by the caller.
                    int i = Convert.ToInt32(value);
                    field.SetValue(contact, i);
                    break;
                case FieldDataType.Currency:
                case FieldDataType.Decimal:
                    // Same failure rules as the integer case, using the decimal range.
                    decimal d = Convert.ToDecimal(value);
                    field.SetValue(contact, d);
                    break;
                // For any other type nothing is set, but the contact is still saved below.
                default:
                    break;
            }

            // Saves this contact immediately, which is why a later cancel or error leaves earlier
            // contacts changed.
            contact.Update(); // update!


        }

        /// <summary>
        /// Refills the value suggestions whenever the field changes; the value box stays editable,
        /// so free text can still be typed.
        /// </summary>
        private void fieldComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            MutableEntityFieldDescriptor med = (MutableEntityFieldDescriptor)fieldComboBox.SelectedItem;
            valueToAppendComboBox.Items.Clear();

            switch (med.ACTFieldType)
            {
                case FieldDataType.YesNo:
                    valueToAppendComboBox.Items.Add("True");
                    valueToAppendComboBox.Items.Add("False");
                    break;
                case FieldDataType.Character:
                case FieldDataType.Email:
                case FieldDataType.Initials:
                case FieldDataType.Memo:
                case FieldDataType.Uppercase:
                case FieldDataType.URL:
                    try
                    {
                        // Finds the framework field whose column name matches the selected
                        // descriptor, then uses its pick list attribute, if any, as the source of
                        // suggestions.
                        foreach (FieldDescriptor fd in _actApp.ActFramework.Fields.GetFields(RecordType.Contact))
                        {
                            if (fd.ColumnName == med.ColumnName)
                            {
                                if (fd.Attributes.Contains(FieldProperty.PickListID))
                                {
                                    PickListAttribute attr = (PickListAttribute)fd.Attributes[FieldProperty.PickListID];

                                    foreach (PickListItem pli in _actApp.ActFramework.PickLists.GetPickList(attr.PickListID).Items)
                                    {
                                        valueToAppendComboBox.Items.Add(pli.Value.ToString());
                                    }
                                }
                                // Stops at the first column match whether or not it has a pick
                                // list.
                                break;
                            }
                        }
                    }
                    catch { }
                    break;
                default:
                    break;
            }

        }

        private void AppendFieldForm_Load(object sender, EventArgs e)
        {
            this.Text = "Append to Field Value Plugin";
            // Stored here because the click and selection handlers read _actApp, so they depend on
            // Load having run first.
            _actApp = ActApplication.Instance;
            MutableEntityFieldDescriptor[] descriptors = _actApp.ActFramework.Contacts.GetMutableEntityFieldDescriptors();

            for (int i = 0; i < descriptors.Length; i++)
            {
                MutableEntityFieldDescriptor field = descriptors[i];
                // Read-only fields are never offered.
                if (field.IsReadOnly)
                {
                    continue;
                }
                // Only these text-like types are listed; fieldComboBox is sorted, so entries
                // appear alphabetically by their text.
                switch (field.ACTFieldType)
                {
                    case FieldDataType.Character:
                    case FieldDataType.URL:
                    case FieldDataType.Email:
                    case FieldDataType.Initials:
                    case FieldDataType.Phone:
                    case FieldDataType.Memo:
                    case FieldDataType.Uppercase:
                        fieldComboBox.Items.Add(field);
                        break;
                    default:

                        break;
                }

            }

            // Selecting the first entry raises SelectedIndexChanged, so the suggestions for that
            // field are filled before the form shows.
            fieldComboBox.SelectedIndex = 0;
            // Starts disabled; the value box's TextChanged handler enables it once text is
            // present.
            processButton.Enabled = false;

        }

        /// <summary>
        /// Whitespace-only text counts as non-empty, so a single space enables processing and
        /// appends that space.
        /// </summary>
        private void valueToAppendComboBox_TextChanged(object sender, EventArgs e)
        {
            if (!String.IsNullOrEmpty(valueToAppendComboBox.Text))
            {
                processButton.Enabled = true;
            }
            else
            {
                processButton.Enabled = false;
            }
        }
    }
}

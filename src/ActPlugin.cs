/*
 * Plugin that adds one text-only menu command to the host application and opens an AppendFieldForm
 * dialog when it is clicked. OnLoad only subscribes to the logon and logoff events, and the
 * command is created after each logon. RegTextCommandButton places the button in a command-bar
 * group derived from the command name and records it in a shared list. Application_ViewLoaded then
 * shows the recorded buttons when the loaded view's type name matches one of two resource strings,
 * and hides them for any other view.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Act.UI;
using Localization;
using Act.UI.Core;
using System.Runtime.CompilerServices;

namespace Append2Field
{
    public class ActPlugin : IPlugin
    {
        private ActApplication Application;
        /// <summary>
        /// Buttons registered by RegTextCommandButton whose visibility follows the current view; a
        /// new list is made at each logon, so it is null until the first logon.
        /// </summary>
        List<CommandBarButton> m_lstButtonsBindingViews;

        #region IPlugin 成员

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnLoad(ActApplication actApp)
        {
            Application = actApp;
            Application.AfterLogon += new EventHandler(Application_AfterLogon);
            Application.BeforeLogoff += new EventHandler(Application_BeforeLogoff);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void Application_AfterLogon(object o, EventArgs s)
        {
            try
            {
                m_lstButtonsBindingViews = new List<CommandBarButton>();
                // Unsubscribing before subscribing keeps at most one ViewLoaded subscription
                // across repeated logons, so visibility is not toggled twice per view.
                Application.ViewLoaded -= new ViewEventHandler(Application_ViewLoaded);
                Application.ViewLoaded += new ViewEventHandler(Application_ViewLoaded);

                // Resource string 0 is the command name; ParentStr takes the part before its last
                // separator to find the parent menu group.
                RegTextCommandButton(GetResourceString(0), GetButtonCaption(), GetButtonIcon(), false, AppendField_CommandClick);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void Application_ViewLoaded(object o, ViewEventArgs s)
        {
            try
            {
                string ViewTypeName = s.View.GetType().FullName;
                // Compares the view's full type name with two resource strings; exceptions in this
                // handler are swallowed, leaving button visibility unchanged.
                if (ViewTypeName == GetResourceString(106) || ViewTypeName == GetResourceString(184))
                {
                    foreach (CommandBarButton btn in m_lstButtonsBindingViews)
                    {
                        btn.IsVisible = true;
                    }
                }
                else
                {
                    foreach (CommandBarButton btn in m_lstButtonsBindingViews)
                    {
                        btn.IsVisible = false;
                    }
                }
            }
            catch { }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void AppendField_CommandClick(string o)
        {
            new AppendFieldForm().ShowDialog();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void Application_BeforeLogoff(object o, EventArgs s)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void RegTextCommandButton(string cmdName, string cmdCaption, Icon icon, bool isSep, CommandHandler cmdHandler)
        {
            CommandBarButton button;
            try
            {
                // A control already present under this name, for example from an earlier logon, is
                // revoked and removed first so it is not added twice.
                if (IsMenuRegistered(cmdName))
                {
                    UnRegMenu(cmdName);
                }
                CommandBarControl cbGroup = Application.Explorer.CommandBarCollection[GetResourceString(258)].ControlCollection[ParentStr(cmdName)];

                button = new CommandBarButton(cmdCaption, cmdCaption, null, cmdName, null, null);
                button.DisplayStyle = CommandBarControl.ItemDisplayStyle.TextOnly;
                if (icon != null)
                {
                    button.Icon = icon;
                }

                // The command is registered before the button is attached, and the button joins
                // the tracking list only when every earlier step succeeded.
                button.HasSeparator = isSep;
                Application.RegisterCommand(cmdName, cmdHandler, RegisterType.Global);
                cbGroup.AddSubItem(button);
                m_lstButtonsBindingViews.Add(button);
            }
            catch { }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        bool IsMenuRegistered(string cmdName)
        {
            return Application.Explorer.CommandBarCollection[GetResourceString(258)].ControlCollection[cmdName] != null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        string ParentStr(string cmdName)
        {
            // If the separator does not occur, LastIndexOf returns -1 and Substring throws
            // ArgumentOutOfRangeException; for a name whose last separator is at index 7, the
            // first seven characters are returned.
            return cmdName.Substring(0, cmdName.LastIndexOf(GetResourceString(292)));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void UnRegMenu(string cmdName)
        {
            // The command handler is revoked before its control is looked up and removed from the
            // parent group.
            Application.RevokeCommand(cmdName);

            CommandBarControl ctlMenu;
            ctlMenu = Application.Explorer.CommandBarCollection[GetResourceString(258)].ControlCollection[cmdName];
            Application.Explorer.CommandBarCollection[GetResourceString(258)].ControlCollection[ParentStr(cmdName)].RemoveSubItem(ctlMenu);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnUnLoad()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetResourceString(int index)
        {
            return StringTable.GetString(index);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetButtonCaption()
        {
            return LocalizedStrings.GetPluginName();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Icon GetButtonIcon()
        {
            return LocalizedStrings.GetIcon();
        }


        #endregion
    }
}

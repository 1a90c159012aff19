// Stand-in for ACT!'s UI (ACT! is a host program that no registry serves): only the members
// Append2Field calls, plus the host's side: log on and off, show a view, click a command.
using System;
using System.Collections.Generic;
using System.Drawing;
using Act.Framework;
using Act.Framework.Contacts;
using Act.UI.Core;

namespace Act.UI
{
    public interface IPlugin
    {
        void OnLoad(ActApplication actApp);
        void OnUnLoad();
    }

    public delegate void CommandHandler(string command);

    public delegate void ViewEventHandler(object sender, ViewEventArgs e);

    public enum RegisterType { Global }

    public class ViewEventArgs : EventArgs
    {
        public ViewEventArgs(object view)
        {
            View = view;
        }

        public object View { get; }
    }

    public class ContactListView { }

    public class ContactDetailView { }

    public class ApplicationState
    {
        public ContactList CurrentContactList { get; set; }
    }

    /// <summary>The main window: its menu bar holds the Tools menu.</summary>
    public class Explorer
    {
        public Explorer()
        {
            var menuBar = new CommandBarControl("MenuBar", "", "MenuBar");
            menuBar.AddSubItem(new CommandBarControl("Tools", "&Tools", "Tools"));
            CommandBarCollection.Add(menuBar.Name, menuBar);
        }

        public Dictionary<string, CommandBarControl> CommandBarCollection { get; } = new Dictionary<string, CommandBarControl>();
    }

    public class ActApplication
    {
        readonly Dictionary<string, CommandHandler> commands = new Dictionary<string, CommandHandler>();

        public ActApplication(ActFramework framework)
        {
            ActFramework = framework;
            Instance = this;
        }

        public static ActApplication Instance { get; private set; }
        public ActFramework ActFramework { get; }
        public ApplicationState ApplicationState { get; } = new ApplicationState();
        public Explorer Explorer { get; } = new Explorer();

        public event EventHandler AfterLogon;
        public event EventHandler BeforeLogoff;
        public event ViewEventHandler ViewLoaded;

        public void RegisterCommand(string name, CommandHandler handler, RegisterType type) => commands.Add(name, handler);

        public void RevokeCommand(string name) => commands.Remove(name);

        public void Logon() => AfterLogon?.Invoke(this, EventArgs.Empty);

        public void Logoff() => BeforeLogoff?.Invoke(this, EventArgs.Empty);

        public void ShowView(object view) => ViewLoaded?.Invoke(this, new ViewEventArgs(view));

        /// <summary>Runs a registered command, as a click on its button does.</summary>
        public void ExecuteCommand(string name) => commands[name](name);
    }
}

namespace Act.UI.Core
{
    /// <summary>A menu bar, menu or button; a menu's items are in its ControlCollection.</summary>
    public class CommandBarControl
    {
        public enum ItemDisplayStyle { ImageAndText, TextOnly }

        public CommandBarControl(string name, string text, string command)
        {
            Name = name;
            Text = text;
            Command = command;
        }

        public string Name { get; }
        public string Text { get; }
        public string Command { get; }
        public bool IsVisible { get; set; } = true;
        public CommandBarControlCollection ControlCollection { get; } = new CommandBarControlCollection();

        public void AddSubItem(CommandBarControl item) => ControlCollection.Add(item);

        public void RemoveSubItem(CommandBarControl item) => ControlCollection.Remove(item);
    }

    public class CommandBarControlCollection : List<CommandBarControl>
    {
        /// <summary>The control that runs a command, found inside menus too; null when absent.</summary>
        public CommandBarControl this[string command]
        {
            get
            {
                foreach (CommandBarControl control in this)
                {
                    CommandBarControl found = control.Command == command ? control : control.ControlCollection[command];
                    if (found != null)
                    {
                        return found;
                    }
                }
                return null;
            }
        }
    }

    public class CommandBarButton : CommandBarControl
    {
        public CommandBarButton(string name, string text, Image image, string command, string toolTipText, string shortcut)
            : base(name, text, command)
        {
        }

        public ItemDisplayStyle DisplayStyle { get; set; }
        public Icon Icon { get; set; }
        public bool HasSeparator { get; set; }
    }
}

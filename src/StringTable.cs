/*
 * Maps a few sparse integer indexes to fixed strings: the plugin's command name, two contact view
 * type names, the menu bar key and a slash. Any other index throws ArgumentOutOfRangeException.
 */
using System;
using System.Runtime.CompilerServices;

namespace Append2Field
{
    /// <summary>The plugin's string table, read by index.</summary>
    internal class StringTable
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetString(int index)
        {
            switch (index)
            {
                case 0: return "Tools/AppendToField";
                case 106: return "Act.UI.ContactListView";
                case 184: return "Act.UI.ContactDetailView";
                case 258: return "MenuBar";
                case 292: return "/";
                default: throw new ArgumentOutOfRangeException(nameof(index));
            }
        }
    }
}

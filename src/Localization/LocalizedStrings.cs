/*
 * Returns the plugin's fixed English texts and a blank menu icon, each from its own method with
 * inlining turned off. The update question is a format string whose {0} takes the contact count,
 * and the record error text ends in a blank line so that the error's details can follow it; the
 * tests show both filled in, e.g. "the 3 contacts".
 */
using System.Drawing;
using System.Runtime.CompilerServices;

namespace Localization
{
    /// <summary>The plugin's texts and its menu icon.</summary>
    internal static class LocalizedStrings
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetPluginName()
        {
            return "Append to Field Value Plugin";
        }

        /// <summary>A blank placeholder: the plugin ships no art.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Icon GetIcon()
        {
            // A new 16 by 16 bitmap is never drawn on, so the icon shows nothing.
            return Icon.FromHandle(new Bitmap(16, 16).GetHicon());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetConfirmUpdateText()
        {
            return "Are you sure you want to update the {0} contacts in this contact list?";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetConfirmCancelText()
        {
            return "Canceling will keep the changes already made.\n\nAre you sure you want to cancel?";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetRecordErrorText()
        {
            return "There was an error processing a contact.\n\n";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetChangesSavedText()
        {
            return "Changes Saved You can now close this window.";
        }
    }
}

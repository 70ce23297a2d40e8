/*
 * Remembers a dialog result per id as an integer registry value under the current user's
 * SOFTWARE\company\product\MessageBoxRecall key. Writes drop any failure silently. Reads report
 * false when the value is missing, unreadable or None, so callers can decide whether to show the
 * dialog again.
 */
using Microsoft.Win32;
using System.IO;
using System.Windows.Forms;

namespace Obvoto.BaseClasses.UI
{
    public class AdvancedMessageBoxHelper
    {
        public static void SetRegValue(string id, DialogResult result)
        {
            try
            {
                // Any exception is swallowed, so a failed write leaves no trace.
                Registry.SetValue(AdvancedMessageBoxHelper.GetRegPath(false), id, (int)result);
            }
            catch
            {
            }
        }

        public static bool GetRegValue(string id, out DialogResult result)
        {
            result = DialogResult.None;
            try
            {
                // A missing value yields the default 0, which is None, so the method returns
                // false. A missing key yields null, and unboxing it throws into the catch, so that
                // also returns false.
                result = (DialogResult)(int)Registry.GetValue(AdvancedMessageBoxHelper.GetRegPath(false), id, 0);
            }
            catch
            {
                return false;
            }
            return result != DialogResult.None;
        }

        public static string GetRegPath(bool subKeyOnly)
        {
            string baseKey = "";
            // With subKeyOnly true, Path.Combine skips the empty first segment and yields a path
            // starting at "SOFTWARE" that is relative to a hive.
            if (!subKeyOnly)
                baseKey = Registry.CurrentUser.ToString();
            return Path.Combine(baseKey, "SOFTWARE", Application.CompanyName, Application.ProductName, "MessageBoxRecall");
        }
    }
}

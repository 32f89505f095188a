// Stand-in for NortaRix.Lib.WPF's LibHelper: path, file and browser helpers.
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace NortaRix.Lib.WPF.Helpers
{
    public static class LibHelper
    {
        public static bool IsDriveLetterPath(string path)
        {
            return path != null && Regex.IsMatch(path, @"^[A-Za-z]:[\\/]");
        }

        public static bool IsFileInUse(string path)
        {
            try
            {
                using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    return false;
                }
            }
            catch (IOException)
            {
                return true;
            }
        }

        public static void OpenUrlInBrowser(string url)
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
    }
}

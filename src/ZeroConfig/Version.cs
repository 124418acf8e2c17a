/*
 * Compares a remote version file with the running assembly's version and offers the download page
 * when the remote one is newer. VersionStr and ParseVersion reduce both sides to major and minor
 * integers, which CheckForUpdates compares after fetching the file into a temporary path and
 * deleting it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows.Forms;

namespace BonjourBrowser
{
    public static class Version
    {
        private const string CheckUrl = "https://vendor.example/Downloads/BonjourBrowser/win-ver";
        private const string DownloadUrl = "https://vendor.example/Downloads/BonjourBrowser/BonjourBrowserSetup.exe";

        /// <summary>
        /// Formats the minor part with two digits, so assembly version 2.3 gives "2.03", which
        /// ParseVersion reads back as major 2, minor 3.
        /// </summary>
        public static string VersionStr
        {
            get
            {
                Assembly currentAssembly = Assembly.GetExecutingAssembly();
                var assemblyName = currentAssembly.GetName();
                var ver = assemblyName.Version;
                return ver.Major + "." + String.Format("{0:00}", ver.Minor);
            }
        }

        /// <summary>
        /// Splits at the first dot: "2.03" gives 2 and 3, and "1.10" followed by a newline gives 1
        /// and 10 because Convert.ToInt32 accepts surrounding whitespace. No dot makes Substring(0,
        /// -1) throw, and a null string throws too, so both return false; after a failure the
        /// outputs may hold partial values, so only the return value counts.
        /// </summary>
        public static bool ParseVersion(string version, out int major, out int minor)
        {
            major = 0;
            minor = 0;
            try
            {
                var dotPosition = version.IndexOf(".");
                major = Convert.ToInt32(version.Substring(0, dotPosition));
                minor = Convert.ToInt32(version.Substring(dotPosition + 1));
            }
            catch (Exception)
            {
                return false;
            }


            return true;
        }

        /// <summary>
        /// The temporary file is deleted on both the failure and the success path, and the cursor
        /// is reset before any message box appears.
        /// </summary>
        public static void CheckForUpdates(Form currentWindow)
        {
            Cursor.Current = Cursors.WaitCursor;
            var path = Path.GetTempFileName();
            var webClient = new WebClient();
            try
            {
                webClient.DownloadFile(CheckUrl, path);
            }
            catch (Exception)
            {
                MessageBox.Show(currentWindow, "Could not check for updates", "Update check", MessageBoxButtons.OK);
                Cursor.Current = Cursors.Arrow;
                File.Delete(path);
                return;
            }

            var reader = new StreamReader(path);
            var remoteVersion = reader.ReadToEnd();
            reader.Close();
            Cursor.Current = Cursors.Arrow;
            File.Delete(path);

            int remoteMajor, remoteMinor, major, minor;
            var okLocal = ParseVersion(VersionStr, out major, out minor);
            var okRemote = ParseVersion(remoteVersion, out remoteMajor, out remoteMinor);
            if (okLocal && okRemote)
            {
                // Major decides first, then minor: local "1.05" against remote "1.10" prompts,
                // while remote "1.5" parses to minor 5, equals local "1.05" and counts as up to
                // date.
                if ((major < remoteMajor) || (major == remoteMajor && minor < remoteMinor))
                {
                    var messageStr = "New version of Bonjour Browser (" + remoteVersion + ") is available. Would you like to download the updated version in your browser?";
                    if (MessageBox.Show(currentWindow, messageStr, "Update check", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        try
                        {
                            BrowserForm.OpenUrl(DownloadUrl);
                        }
                        catch
                        {
                            
                        }
                        // The application exits after Yes whether or not the browser could be
                        // opened.
                        Application.Exit();
                    }
                }
                else
                {
                    MessageBox.Show(currentWindow, "Bonjour Browser is up to date", "Update check", MessageBoxButtons.OK);
                }
            }
            else
            {
                MessageBox.Show(currentWindow, "Could not check for updates", "Update check", MessageBoxButtons.OK);
            }
        }
    }
}

/*
 * Hosts the browsing window: it launches a local mDNSResponder helper, enumerates advertised
 * service types through a NetServiceBrowser, then walks those types one at a time to collect their
 * instances and lists them sorted by type. The walk is event-driven:
 * NsBrowserDidFindServiceToFillList starts it, and while fillList is true NsBrowserDidFindService
 * gathers each type's instances and requests the next type until serviceIndex passes the last one,
 * when UpdateUI fills the list. Selecting a row switches that same handler to detail mode, where
 * the instance whose name matches serviceName gets TXT and resolve callbacks that fill the lower
 * panel. Progress goes to a shared log file, and closing the form kills the helper.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using ZeroconfService;
using MenuItem = System.Windows.Forms.MenuItem;

namespace BonjourBrowser
{
    public partial class BrowserForm : Form
    {
        /// <summary>
        /// Guards LogMessage so concurrent calls create the file and append whole lines one at a
        /// time instead of colliding.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// The service currently being resolved; a new resolve, a refresh or a selection change
        /// stops it first, so one resolve is outstanding at a time.
        /// </summary>
        private  NetService _resolvingService;
        private bool _mBrowsing;
        /// <summary>
        /// Its foundServices list and its two events drive both the type walk and the per-selection
        /// search.
        /// </summary>
        public NetServiceBrowser _nsBrowser = new NetServiceBrowser();
        /// <summary>
        /// Static so the static KillMdns can reach the helper started by the constructor; null once
        /// it has been killed.
        /// </summary>
        public static Process MDNSProcess;
        public static string LogFileName;
        /// <summary>
        /// Index into discoveredServices of the type being searched during the walk; reset to 0
        /// whenever a walk starts.
        /// </summary>
        private static int serviceIndex;
        /// <summary>
        /// Mode switch for NsBrowserDidFindService: true while the walk collects instances, false
        /// afterwards when only the selected service's details are tracked.
        /// </summary>
        private bool fillList;
        /// <summary>
        /// The found types sorted by Type, visited in order through serviceIndex.
        /// </summary>
        private List<NetService> discoveredServices;
        /// <summary>
        /// Copies of the instances collected during the walk, handed to UpdateUI once the last type
        /// has reported.
        /// </summary>
        private List<NetService> readyForInsertion;
        /// <summary>
        /// Name of the row last selected; outside the walk, reported instances with any other name
        /// are ignored.
        /// </summary>
        private string serviceName;


        public BrowserForm()
        {
            // Controls must exist before anything else touches them; the helper is started here,
            // while the first search waits for BrowserShown.
            InitializeComponent();
            StartMdns(GetMDNSResponderPath());

            _nsBrowser.DidFindService += NsBrowserDidFindService;
            _nsBrowser.DidFindServiceToFillList += NsBrowserDidFindServiceToFillList;

            // LogFileName is assigned last, and LogMessage returns while it is null, so anything
            // logged before this point is dropped.
            var logDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Example Vendor\Bonjour Browser\Root");

            if (!Directory.Exists(logDirectory))
            {
                Directory.CreateDirectory(logDirectory);
            }
            LogFileName = logDirectory + @"\log.txt";
        }

        /// <summary>
        /// Expects mDNSResponder.exe beside the running assembly; nothing checks that it exists, so
        /// a missing file surfaces when StartMdns calls Process.Start.
        /// </summary>
        private static string GetMDNSResponderPath()
        {
            string executingAssemblyPath = Assembly.GetExecutingAssembly().Location;
            string currentFolder = Path.GetDirectoryName(executingAssemblyPath);
            return currentFolder + "\\mDNSResponder.exe";
        }

        private void StartMdns(string mdnsResponderPath)
        {
            // UseShellExecute must be false for CreateNoWindow to take effect, so the helper runs
            // without a console window; if it can't be launched Process.Start throws and form
            // construction fails.
            ProcessStartInfo startInfo = new ProcessStartInfo(mdnsResponderPath) { CreateNoWindow = true };
            startInfo.UseShellExecute = false;
            startInfo.Arguments = "-server ";
            MDNSProcess = Process.Start(startInfo);
        }

        /// <summary>
        /// A Kill failure, for example on a process that has already exited, is ignored, and
        /// clearing the reference makes a repeat call do nothing.
        /// </summary>
        private static void KillMdns()
        {
            if (MDNSProcess == null) return;
            try
            {
                MDNSProcess.Kill();
            }
            catch (Exception)
            {
            }

            MDNSProcess = null;

        }

        /// <summary>
        /// Appends one line per call in the form timestamp, two tabs, message, creating the file on
        /// first use; every I/O error is swallowed so logging does not throw into its caller.
        /// </summary>
        public static void LogMessage(string message)
        {
            lock (_lock)
            {
                try
                {
                    if (LogFileName == null) return;
                    if (!File.Exists(LogFileName))
                    {
                        var fileStream = File.Create(LogFileName);
                        fileStream.Close();
                    }
                    using (var tw = File.AppendText(LogFileName))
                    {
                        tw.Write(DateTime.Now + "\t\t" + message);
                        tw.Write(Environment.NewLine);
                    }
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Starts the type walk. Sorting by Type fixes the visiting order, and resetting
        /// serviceIndex and readyForInsertion discards any earlier walk's results. With no found
        /// types the list stays as refresh left it.
        /// </summary>
        private void NsBrowserDidFindServiceToFillList(NetServiceBrowser browser, NetService service, bool moreComing)
        {
            if (_nsBrowser.foundServices.Count == 0) return;
            serviceIndex = 0;
            fillList = true;
            readyForInsertion = new List<NetService>();
             discoveredServices = _nsBrowser.foundServices.OrderBy(u => u.Type).ToList();
             foreach (NetService s in discoveredServices)
             {
                 LogMessage("Found service: " + s.Type);
             }
             UseWaitCursor = true;
             // Only the first type is searched here; each later type is requested by
             // NsBrowserDidFindService once the previous one reports moreComing false.
             _nsBrowser.SearchForService(discoveredServices[0].Type, "");
        }

        /// <summary>
        /// lock(this) serialises these callbacks; Monitor locks are reentrant, so the recursive
        /// call in the catch block does not deadlock.
        /// </summary>
        private void NsBrowserDidFindService(NetServiceBrowser browser, NetService service, bool moreComing)
        {
            lock (this)
            {
                LogMessage("NsBrowserDidFindService " + service.Type);
                // Detail mode: the search started by a selection reports instances of the selected
                // type, and only the one named serviceName gets TXT and resolve handlers and
                // starts monitoring.
                if (!fillList)
                {
                    LogMessage("NsBrowserDidFindService fillList = false");

                    if (service.Name != serviceName) return;
                    service.DidUpdateTXT += NsDidUpdateTXT;
                    service.DidResolveService += NsDidResolveService;
                    service.StartMonitoring();
                    return;
                }
                if (service.Type != null)
                {
                    // A new NetService fixed to the "local." domain is stored instead of the
                    // reported object; it becomes the row's Tag and is what Resolve later works
                    // on.
                    var newService = new NetService("local.", service.Type, service.Name);

                    readyForInsertion.Add(newService);
                }
                LogMessage("NsBrowserDidFindService moreComing = " + moreComing);
                // moreComing false ends one type's batch. With types [A, B]: after A's last
                // instance serviceIndex becomes 1 and B is searched; after B's last it becomes 2,
                // equal to Count, so the walk ends and UpdateUI runs.
                if (!moreComing)
                {
                    serviceIndex++;
                    LogMessage("NsBrowserDidFindService serviceIndex = " + serviceIndex);
                    LogMessage("NsBrowserDidFindService count = " + discoveredServices.Count());

                    if (serviceIndex >= discoveredServices.Count())
                    {
                        fillList = false;
                        UpdateUI();
                    }
                    else
                    {
                        try
                        {
                            _nsBrowser.SearchForService(discoveredServices[serviceIndex].Type, "");
                        }
                        catch (DNSServiceException ex)
                        {
                            LogMessage("Exception: " + ex.Message);
                            // The placeholder has a null Type, so it adds nothing, and with
                            // moreComing false it re-enters the branch above; the walk therefore
                            // keeps advancing and still reaches UpdateUI rather than stalling on a
                            // failed search.
                            serviceIndex++;
                            this.NsBrowserDidFindService(browser, new NetService(null, null, null), false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sorts by Type, then drops an entry whose next neighbour has the same Type and Name.
        /// Example: [A/x, A/x, B/y]; at i=0 the pair matches and index 0 is removed, giving [A/x,
        /// B/y]; at i=0 they differ, i becomes 1 and the loop stops at Count-1. Rows are appended
        /// to whatever servicesList holds; refresh is what clears it.
        /// </summary>
        private void UpdateUI()
        {
            readyForInsertion = readyForInsertion.OrderBy(u => u.Type).ToList();
            for (var i = 0; i < readyForInsertion.Count - 1;)
            {
                if (readyForInsertion[i].Type == readyForInsertion[i + 1].Type &&
                    readyForInsertion[i].Name == readyForInsertion[i + 1].Name)
                    readyForInsertion.RemoveAt(i);
                else
                    i++;
            }
            // With nothing collected, the services list is left untouched.
            if (!readyForInsertion.Any())
                return;
            servicesList.BeginUpdate();
            foreach (NetService tempService in readyForInsertion)
            {
                var item = new ListViewItem(tempService.Type);
                item.Tag = tempService;
                item.SubItems.Add(tempService.Name);
                servicesList.Items.Add(item);
            }
            servicesList.EndUpdate();
            UseWaitCursor = false;
        }

        /// <summary>
        /// Tears down any search and resolve in progress, clears the detail panel and the services
        /// list, then asks for the service types, whose result arrives through
        /// DidFindServiceToFillList. A failure to start is shown in a message box rather than
        /// thrown.
        /// </summary>
        private void refresh()
        {
            _nsBrowser.Stop();
            if (_resolvingService != null)
            {
                _resolvingService.Stop();
                _resolvingService = null;
            }
            ClearTXTInfo();
            _mBrowsing = false;
            servicesList.BeginUpdate();
            servicesList.Items.Clear();
            servicesList.EndUpdate();

            try
            {
                _nsBrowser.SearchForServices();
            }
            catch (Exception exc)
            {
                MessageBox.Show("Seems like Bonjour isn't running. Exception states: " + exc.Message, "Bonjour Browser");
            }
        }

        private void StartStopButtonClick(object sender, EventArgs e)
        {
            refresh();
        }

        /// <summary>
        /// Hides the four detail controls and empties both lists; they become visible again only
        /// when NsDidUpdateTXT receives a record.
        /// </summary>
        private void ClearTXTInfo()
        {
            txtRecordLabel.Visible = false;
            txtRecordListView.Visible = false;
            ipListView.Visible = false;
            ipAddressLabel.Visible = false;
            txtRecordListView.BeginUpdate();
            txtRecordListView.Items.Clear();
            txtRecordListView.EndUpdate();
            ipListView.BeginUpdate();
            ipListView.Items.Clear();
            ipListView.EndUpdate();
        }

        /// <summary>
        /// Stops any previous resolve before replacing it; the result arrives in
        /// NsDidResolveService, which rebuilds the IP list.
        /// </summary>
        private void Resolve(NetService service)
        {
            if (_resolvingService != null)
            {
                _resolvingService.Stop();
            }
            _resolvingService = service;
            service.DidResolveService += NsDidResolveService;
            service.ResolveWithTimeout(5);
        }

        private void NsDidResolveService(NetService service)
        {
            var addresses = service.Addresses;
            ipListView.BeginUpdate();
            ipListView.Items.Clear();
            foreach (IPEndPoint endpoint in addresses)
            {
                var item = new ListViewItem(endpoint.Address + ":" + endpoint.Port);
                item.Tag = service;
                item.SubItems.Add(service.Name);
                ipListView.Items.Add(item);
            }
            ipListView.EndUpdate();
            UseWaitCursor = false;
        }

        /// <summary>
        /// Replaces the TXT rows with the decoded dictionary. When it is null only the label text
        /// changes and the list is cleared, leaving visibility as it was; otherwise all four detail
        /// controls are shown, including the IP list that NsDidResolveService fills.
        /// </summary>
        private void NsDidUpdateTXT(NetService service)
        {
            byte[] TXTdata = service.TXTRecordData;
            var TXTDict = NetService.DictionaryFromTXTRecordData(TXTdata);

            if (TXTDict == null)
            {
                txtRecordLabel.Text = "No TXT Record Available";
                txtRecordListView.BeginUpdate();
                txtRecordListView.Items.Clear();
                txtRecordListView.EndUpdate();
                return;
            }
            txtRecordLabel.Text = string.Format("{0} TXT Records:", TXTDict.Count);
            txtRecordListView.BeginUpdate();
            txtRecordListView.Items.Clear();
            foreach (DictionaryEntry entry in TXTDict)
            {
                var key = (string)entry.Key;
                var val = (byte[])entry.Value;
                string valString;
                // Encoding.UTF8 substitutes replacement characters for invalid bytes rather than
                // throwing, so the "[Binary Data]" text covers values GetString rejects outright,
                // such as null.
                try
                {
                    valString = System.Text.Encoding.UTF8.GetString(val);
                }
                catch
                {
                    valString = "[Binary Data]";
                }
                var item = new ListViewItem(key);
                item.SubItems.Add(valString);
                txtRecordListView.Items.Add(item);
            }
            txtRecordLabel.Visible = true;
            txtRecordListView.Visible = true;
            ipAddressLabel.Visible = true;
            ipListView.Visible = true;
            txtRecordListView.EndUpdate();
        }

        /// <summary>
        /// ListView raises this on deselection as well as selection, so moving to another row runs
        /// it twice: first with nothing selected, taking the clearing path, then for the new row.
        /// The search started here lands in the detail path of NsBrowserDidFindService because
        /// fillList is false after the walk.
        /// </summary>
        private void ServicesListSelectedIndexChanged(object sender, EventArgs e)
        {
            _nsBrowser.Stop();
            if (_resolvingService != null)
            {
                _resolvingService.Stop();
                _resolvingService = null;
            }
            ClearTXTInfo();
            _mBrowsing = false;
            var selected = servicesList.SelectedItems;
            NetService selectedService = null;
            if (selected.Count > 0)
            {
                selectedService = (NetService)selected[0].Tag;
            }
            if (selectedService != null)
            {
                // Set before the search so the name filter in NsBrowserDidFindService is in place
                // when instances are reported.
                serviceName = selectedService.Name;
                _nsBrowser.SearchForService(selectedService.Type, selectedService.Domain);
                _mBrowsing = true;
                if (selected.Count <= 0) return;
                // The resolve supplies addresses, while monitoring of the matched instance
                // supplies TXT updates.
                Resolve(selectedService);
                return;
            }
            ClearTXTInfo();
        }

        private void Browser_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Shows the version with a two-digit minor, so 1.5 is displayed as "1.05", then starts the
        /// first browse; browsing begins only once the form is visible.
        /// </summary>
        private void BrowserShown(object sender, EventArgs e)
        {
            Assembly currentAssembly = Assembly.GetExecutingAssembly();
            var assemblyName = currentAssembly.GetName();
            var ver = assemblyName.Version;
            var str = String.Format("{0}.{1}",
                                        ver.Major,
                                        String.Format("{0:00}", ver.Minor));
            labelVersion.Text = "Bonjour Browser v. " + str + " © 2011-2015 Example Vendor, Obtedex";


            servicesList.Scrollable = true;
            servicesList.View = View.Details;
            ColumnHeader columnHeader = new ColumnHeader();
            columnHeader.Text = "";
            columnHeader.Name = "";
            columnHeader.Width = 315;
            refresh();
        }

        private void linkCheckForUpdates_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Version.CheckForUpdates(this);
        }

        private void linkLabelWebsite_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            OpenUrl("http://vendor.example/bonjourbrowser");
        }

        // Mono 6.8 finds xdg-open for a URL but never runs it, so the URL is handed to xdg-open here
        public static void OpenUrl(string url)
        {
            try
            {
                Process.Start(url);
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // Exceptions other than Win32Exception, and failures of this fallback, propagate
                // to the caller.
                Process.Start("xdg-open", url);
            }
        }

        private void Browser_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Stops the helper so it does not outlive the window.
            KillMdns();
        }

        /// <summary>
        /// Right-click only: builds a one-entry menu for the row under the pointer, assigns it as
        /// the list's ContextMenu and shows it at the click point; a click on empty space shows
        /// nothing. Copy puts "Key: k" and "Value: v" on two lines, and clipboard errors are
        /// ignored.
        /// </summary>
        private void txtRecordListView_MouseDown(object sender, MouseEventArgs e)
        {
            var list = sender as ListView;
            if (list == null) return;
            if (e.Button != MouseButtons.Right) return;
            var item = list.GetItemAt(e.X, e.Y);
            if (item == null) return;
            var contextMenu = new[] { new MenuItem("Copy", (o, args) =>
            {
                try
                {
                    var s = "Key: " + item.Text + Environment.NewLine + "Value: " + item.SubItems[1].Text;
                    Clipboard.SetText(s);
                }
                catch
                {

                }
            })
                        };
            list.ContextMenu = new ContextMenu(contextMenu);
            list.ContextMenu.Show(list, new Point(e.X, e.Y));
        }


        /// <summary>
        /// Same menu pattern as the TXT list, copying the row's type and name; SubItems[1] exists
        /// because UpdateUI adds the name to every row.
        /// </summary>
        private void servicesList_MouseDown(object sender, MouseEventArgs e)
        {
            var list = sender as ListView;
            if (list == null) return;
            if (e.Button != MouseButtons.Right) return;
            var item = list.GetItemAt(e.X, e.Y);
            if (item == null) return;
            var contextMenu = new[] { new MenuItem("Copy", (o, args) =>
            {
                try
                {
                    var s = "Type: " + item.Text + Environment.NewLine + "Name: " + item.SubItems[1].Text;
                    Clipboard.SetText(s);
                }
                catch
                {

                }
            })
                        };
            list.ContextMenu = new ContextMenu(contextMenu);
            list.ContextMenu.Show(list, new Point(e.X, e.Y));
        }

        /// <summary>
        /// Same menu pattern, copying only the row's "address:port" text.
        /// </summary>
        private void ipListView_MouseDown(object sender, MouseEventArgs e)
        {
            var list = sender as ListView;
            if (list == null) return;
            if (e.Button != MouseButtons.Right) return;
            var item = list.GetItemAt(e.X, e.Y);
            if (item == null) return;
            var contextMenu = new[] { new MenuItem("Copy", (o, args) =>
            {
                try
                {
                    Clipboard.SetText(item.Text);
                }
                catch
                {

                }
            })
                        };
            list.ContextMenu = new ContextMenu(contextMenu);
            list.ContextMenu.Show(list, new Point(e.X, e.Y));
        }

    }
}

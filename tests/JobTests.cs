/*
 * End-to-end tests that run BrowserForm on its own thread through RunningForm, drive it with Get,
 * WaitFor and real clicks, and check what it shows, copies, opens and requests. The Advertiser
 * fixture starts once for the class and advertises three services over mDNS on this machine, which
 * Advertised mirrors. Update checks are sent through a one-shot local proxy that Serve installs,
 * and opened URLs land in a file through the BROWSER script that RecordBrowser installs. The tests
 * need Linux tools: /proc, ip, xdotool, openssl and xdg-open.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace BonjourBrowser.Tests
{
    // One test a job of shared/JOBS.md, through BrowserForm as Program.Main runs it, against the
    // services that the Advertiser holds up on this namespace's loopback.
    public class JobTests : IClassFixture<Advertiser>
    {
        /// <summary>
        /// Each row as RunningForm.Rows gives it for servicesList (type, then name), already in
        /// sorted order, so a sorted list of the rows can be compared with it directly.
        /// </summary>
        private static readonly string[] Advertised = { "_http._tcp. | Garage Cam", "_http._tcp. | Web Box", "_ipp._tcp. | Office Printer" };

        [Fact]
        public void StartShowsTheWindowAndRunsTheResponder()
        {
            using (var run = new RunningForm())
            {
                Assert.Equal("Bonjour browser", run.Get(form => form.Text));
                run.WaitUntilShown();
                Assert.Equal("Bonjour Browser v. 1.00 © 2011-2015 Example Vendor, Obtedex", run.Get(form => RunningForm.Find<Label>(form, "labelVersion").Text));
                // The arguments in /proc/<pid>/cmdline are separated by NUL bytes, so this checks
                // that -server comes right after the executable name.
                var commandLine = File.ReadAllText("/proc/" + BrowserForm.MDNSProcess.Id + "/cmdline");
                Assert.Contains("mDNSResponder.exe\0-server", commandLine);
            }
        }

        [Fact]
        public void BrowseListsEachServiceOnceSortedByTypeAndRefreshListsThemAgain()
        {
            using (var run = new RunningForm())
            {
                var rows = WaitForServices(run);
                Assert.Equal(Advertised, rows.OrderBy(row => row));
                // OrderBy is stable, so this passes as long as the rows are grouped in type order;
                // the order of names within a type is not checked.
                Assert.Equal(rows.OrderBy(row => row.Split('|')[0]), rows);
                Assert.False(run.Get(form => form.UseWaitCursor));

                // Clicking and reading happen in one call on the form thread, so the list is read
                // before any later message, such as a newly found service, can refill it.
                Assert.Empty(run.Get(form =>
                {
                    RunningForm.Find<Button>(form, "startStopButton").PerformClick();
                    return RunningForm.Rows(form, "servicesList");
                }));
                Assert.Equal(Advertised, WaitForServices(run).OrderBy(row => row));
            }
        }

        [Fact]
        public void SelectingARowShowsItsTxtRecordsAndAddresses()
        {
            using (var run = new RunningForm())
            {
                ShowDetails(run, "Office Printer");
                Assert.Equal("2 TXT Records:", run.Get(form => RunningForm.Find<Label>(form, "txtRecordLabel").Text));
                // The advertised TXT record is "rp=queue,note=2nd floor", so the keys must appear
                // in the order they were advertised.
                Assert.Equal(new[] { "rp | queue", "note | 2nd floor" }, run.Get(form => RunningForm.Rows(form, "txtRecordListView")));
                Assert.Equal(new[] { "127.0.0.1:631 | Office Printer" }, run.Get(form => RunningForm.Rows(form, "ipListView")));
            }
        }

        [Theory]
        [InlineData("servicesList", "_ipp._tcp.", "Type: _ipp._tcp.\nName: Office Printer")]
        [InlineData("txtRecordListView", "rp", "Key: rp\nValue: queue")]
        [InlineData("ipListView", "127.0.0.1:631", "127.0.0.1:631")]
        public void CopyOnARowPutsItOnTheClipboard(string list, string row, string copied)
        {
            using (var run = new RunningForm())
            {
                ShowDetails(run, "Office Printer");
                // Five pixels into the row's bounds, turned into screen coordinates for xdotool.
                var at = run.OnScreen(list, view => ((ListView)view).Items.Cast<ListViewItem>().First(item => item.Text == row).Bounds.Location + new Size(5, 5));
                // Seeds the clipboard with "-", so WaitFor can tell when the copy has replaced it.
                run.Get(form => { Clipboard.SetText("-"); return true; });
                // A right click opens the row's context menu at the pointer; the left click 15
                // right and 8 down lands on the menu's first item.
                RunningForm.Click(at, 3);
                RunningForm.Click(at + new Size(15, 8), 1);
                // The expected text is written with \n, while the copied text uses the platform's
                // line break.
                Assert.Equal(copied.Replace("\n", Environment.NewLine), run.WaitFor(form => Clipboard.GetText(), text => text != "-"));
            }
        }

        /// <summary>
        /// Against the running version 1.00: a newer version (1.05, or 2.00 with a new major
        /// number) offers a download and is declined with No; an equal or older one is up to date;
        /// unparseable text or no server at all gives the failure message.
        /// </summary>
        [Theory]
        [InlineData("1.05", "New version of Bonjour Browser (1.05) is available. Would you like to download the updated version in your browser?", "No")]
        [InlineData("2.00", "New version of Bonjour Browser (2.00) is available. Would you like to download the updated version in your browser?", "No")]
        [InlineData("1.00", "Bonjour Browser is up to date", "OK")]
        [InlineData("0.50", "Bonjour Browser is up to date", "OK")]
        [InlineData("junk", "Could not check for updates", "OK")]
        [InlineData(null, "Could not check for updates", "OK")]
        public async Task CheckForUpdatesSaysWhatTheVendorsVersionFileMeans(string served, string message, string answer)
        {
            using (var run = new RunningForm())
            {
                var asked = Serve(served);
                ClickLink(run, "linkCheckForUpdates");
                Assert.Equal(message, run.Answer("Update check", answer));
                // With no server, no request is made, so the request lines are only checked when a
                // version is served.
                if (served != null) Assert.Equal(new[] { "CONNECT vendor.example:443 HTTP/1.1", "GET /Downloads/BonjourBrowser/win-ver HTTP/1.1" }, await asked);
                Assert.False(run.Closed);
            }
        }

        [Fact]
        public void AcceptingANewVersionOpensTheDownloadAndExits()
        {
            // Set before the form runs, so xdg-open, when the program starts it, finds the
            // recording script in BROWSER.
            var opened = RecordBrowser();
            using (var run = new RunningForm())
            {
                Serve("1.05");
                ClickLink(run, "linkCheckForUpdates");
                run.Answer("Update check", "Yes");
                Assert.Equal("https://vendor.example/Downloads/BonjourBrowser/BonjourBrowserSetup.exe", WaitForLine(opened));
                Assert.True(SpinWait.SpinUntil(() => run.Closed, 10000));
            }
        }

        [Fact]
        public void WebsiteLinkOpensTheVendorsPage()
        {
            var opened = RecordBrowser();
            using (var run = new RunningForm())
            {
                ClickLink(run, "linkLabelWebsite");
                Assert.Equal("http://vendor.example/bonjourbrowser", WaitForLine(opened));
            }
        }

        [Fact]
        public void ClosingTheWindowEndsTheResponder()
        {
            Process responder;
            using (var run = new RunningForm())
            {
                // Read before closing, because closing the window sets MDNSProcess to null.
                responder = BrowserForm.MDNSProcess;
                // BeginInvoke lets Get return without waiting for the close to finish.
                run.Get(form => form.BeginInvoke(new Action(form.Close)));
                Assert.True(SpinWait.SpinUntil(() => run.Closed, 10000));
            }
            Assert.Null(BrowserForm.MDNSProcess);
            Assert.True(responder.WaitForExit(5000));
        }

        /// <summary>
        /// Without the multicast route on lo, the first mDNS query cannot be sent, so the window
        /// shows its error box; the route is put back in finally so later tests can still browse.
        /// </summary>
        [Fact]
        public void WithoutAMulticastRouteTheWindowSaysBonjourIsNotRunning()
        {
            Ip("route del 224.0.0.0/4 dev lo");
            try
            {
                using (var run = new RunningForm())
                {
                    Assert.StartsWith("Seems like Bonjour isn't running. Exception states: ", run.Answer("Bonjour Browser", "OK"));
                }
            }
            finally
            {
                Ip("route add 224.0.0.0/4 dev lo");
            }
        }

        private static string[] WaitForServices(RunningForm run)
        {
            // Waits for at least as many rows as were advertised; after 20 seconds it returns
            // whatever is listed, and the caller's assertions then fail.
            return run.WaitFor(form => RunningForm.Rows(form, "servicesList"), rows => rows.Length >= Advertised.Length);
        }

        private static void ShowDetails(RunningForm run, string name)
        {
            WaitForServices(run);
            // The row is found by its name column, SubItems[1].
            run.Get(form => RunningForm.Find<ListView>(form, "servicesList").Items.Cast<ListViewItem>().First(item => item.SubItems[1].Text == name).Selected = true);
            // Waits until the TXT list is visible and at least one address is listed, so both
            // details are present before anything is asserted.
            run.WaitFor(form => RunningForm.Find<ListView>(form, "txtRecordListView").Visible && RunningForm.Rows(form, "ipListView").Any(), shown => shown);
        }

        private static void ClickLink(RunningForm run, string name)
        {
            // Waits for the form to be shown, so the link has its final layout before its screen
            // position is read.
            run.WaitUntilShown();
            // Clicks five pixels from the link's left edge, halfway down, which is on its text.
            RunningForm.Click(run.OnScreen(name, link => new Point(5, link.Height / 2)), 1);
        }

        // Points the program's web requests at a one-shot local proxy that tunnels them to a TLS server
        // for vendor.example answering with 'version' (null: nothing listens); gives the request lines it got.
        private static Task<string[]> Serve(string version)
        {
            // Port 0 lets the system choose a free port, which is then read back for the proxy
            // URL.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            // Accepts only a certificate whose hash matches the test certificate; this applies to
            // the whole process.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => certificate.GetCertHashString() == VendorCertificate.Value.GetCertHashString();
            // With nothing to serve, the listener is stopped, so the program's connection to the
            // proxy is refused.
            if (version == null)
            {
                listener.Stop();
                return Task.FromResult<string[]>(null);
            }
            return Task.Run(() =>
            {
                // Takes one client and then stops listening, so only one update check can be
                // answered.
                using (var client = listener.AcceptTcpClient())
                {
                    listener.Stop();
                    // The client sends nothing after CONNECT until it receives the 200 reply, so
                    // the StreamReader cannot read TLS bytes ahead into its buffer.
                    var connect = ReadRequest(client.GetStream());
                    // A plain request instead of a tunnel is returned as it is, so the assertion
                    // shows what came in.
                    if (!connect.StartsWith("CONNECT ")) return new[] { connect };
                    var established = Encoding.ASCII.GetBytes("HTTP/1.0 200 Connection established\r\n\r\n");
                    client.GetStream().Write(established, 0, established.Length);
                    using (var tls = new SslStream(client.GetStream()))
                    {
                        tls.AuthenticateAsServer(VendorCertificate.Value);
                        var request = ReadRequest(tls);
                        // The version is ASCII, so its length in characters is also its length in
                        // bytes for Content-Length.
                        var answer = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: " + version.Length + "\r\n\r\n" + version);
                        tls.Write(answer, 0, answer.Length);
                        return new[] { connect, request };
                    }
                }
            });
        }

        // Gives the first line of an HTTP request, after reading the rest of its head.
        private static string ReadRequest(Stream stream)
        {
            var reader = new StreamReader(stream);
            var request = reader.ReadLine();
            // Stops at the blank line that ends the head, or at the end of the stream, where
            // ReadLine gives null.
            while (!string.IsNullOrEmpty(reader.ReadLine())) { }
            return request;
        }

        // A self-signed certificate for vendor.example, made by openssl, that only this test process trusts.
        private static readonly Lazy<X509Certificate2> VendorCertificate = new Lazy<X509Certificate2>(() =>
        {
            var pfx = Path.GetTempFileName();
            // The key and certificate are both written to stdout and piped into a PKCS#12 file
            // with an empty password, which the next line uses to load it; -legacy selects
            // OpenSSL's older PKCS#12 encryption.
            Process.Start("sh", "-c 'openssl req -x509 -newkey rsa:2048 -nodes -subj /CN=vendor.example -keyout /dev/stdout 2>/dev/null | openssl pkcs12 -export -legacy -passout pass: -out " + pfx + "'").WaitForExit();
            var certificate = new X509Certificate2(pfx, "");
            File.Delete(pfx);
            return certificate;
        });

        // Sets BROWSER, which xdg-open hands URLs to, to a script that writes them to the file it gives.
        private static string RecordBrowser()
        {
            var script = Path.GetTempFileName();
            var opened = script + ".opened";
            // Appends each URL it is given as a line to the .opened file, which is only created at
            // the first call.
            File.WriteAllText(script, "#!/bin/sh\necho \"$1\" >> " + opened + "\n");
            Process.Start("chmod", "+x " + script).WaitForExit();
            Environment.SetEnvironmentVariable("BROWSER", script);
            return opened;
        }

        private static string WaitForLine(string file)
        {
            // Waits up to ten seconds for the first URL; if none comes, File.ReadAllText throws.
            SpinWait.SpinUntil(() => File.Exists(file), 10000);
            return File.ReadAllText(file).Trim();
        }

        private static void Ip(string arguments)
        {
            var ip = Process.Start(new ProcessStartInfo("ip", arguments) { UseShellExecute = false });
            ip.WaitForExit();
            // A nonzero exit, for example without the right to change routes, fails the test.
            Assert.Equal(0, ip.ExitCode);
        }
    }
}

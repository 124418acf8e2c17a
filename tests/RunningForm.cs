using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BonjourBrowser.Tests
{
    // A BrowserForm as Program.Main runs it: made and run with a message loop on an STA thread of its
    // own, so that events reach its controls on that thread. The test reads and acts through Get.
    public sealed class RunningForm : IDisposable
    {
        private readonly Thread _thread;
        private BrowserForm _form;
        private ThreadContext _context;

        /// <summary>
        /// Tests run one at a time (the assembly turns parallel runs off): responder, proxy,
        /// BROWSER, routes and screen clicks are shared by the process.
        /// </summary>
        public RunningForm()
        {
            var loaded = new ManualResetEventSlim();
            _thread = new Thread(() =>
            {
                // Keeps WinForms from putting its own context over the one set below when controls
                // are made.
                WindowsFormsSynchronizationContext.AutoInstall = false;
                _context = new ThreadContext();
                SynchronizationContext.SetSynchronizationContext(_context);
                // Made after the context is set, so queries the form starts post their events to
                // this thread.
                _form = new BrowserForm();
                _form.Load += (sender, e) => loaded.Set();
                Application.Run(_form);
            });
            // Must be set before Start.
            _thread.SetApartmentState(ApartmentState.STA);
            _thread.Start();
            Assert.True(loaded.Wait(TimeSpan.FromSeconds(20)), "the window did not load");
        }

        public T Get<T>(Func<BrowserForm, T> read)
        {
            // with the form thread's context, not the test thread's, which Invoke hands on
            return (T)_form.Invoke(new Func<T>(() =>
            {
                SynchronizationContext.SetSynchronizationContext(_context);
                return read(_form);
            }));
        }

        // What 'read' gives once 'done' holds of it, or after 20 seconds.
        public T WaitFor<T>(Func<BrowserForm, T> read, Func<T, bool> done)
        {
            // Checks every 100 ms; on timeout gives the last value read, done or not.
            var end = DateTime.UtcNow.AddSeconds(20);
            T value;
            while (!done(value = Get(read)) && DateTime.UtcNow < end) Thread.Sleep(100);
            return value;
        }

        // Waits until BrowserShown has run, which writes the version label.
        public void WaitUntilShown()
        {
            WaitFor(form => Find<Label>(form, "labelVersion").Text, text => text.Contains(" v. "));
        }

        // The text of the message box with this caption, once it shows, when its button 'answer' is clicked.
        public string Answer(string caption, string answer)
        {
            // Found by caption among the open forms.
            var box = WaitFor(form => Application.OpenForms.Cast<Form>().FirstOrDefault(open => open.Text == caption), open => open != null);
            Assert.NotNull(box);
            var text = Get(form =>
            {
                box.Controls.OfType<Button>().First(button => button.Text == answer).PerformClick();
                // The box's text comes by reflection from its private field msgbox_text.
                return (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
            });
            // Its modal loop ends on the next message after the click; until then the window ignores Close.
            for (var i = 0; i < 200 && box.IsHandleCreated; i++)
            {
                // An empty post is that next message; at most 200 tries of 100 ms.
                _context.Post(state => { }, null);
                Thread.Sleep(100);
            }
            return text;
        }

        public bool Closed
        {
            // The thread ends when Application.Run returns after the window closes.
            get { return !_thread.IsAlive; }
        }

        public void Dispose()
        {
            // BeginInvoke does not wait; the Join allows 20 seconds, then goes on regardless.
            if (_thread.IsAlive) _form.BeginInvoke(new Action(_form.Close));
            _thread.Join(TimeSpan.FromSeconds(20));
            // A responder that the program left running (a failed test, or Application.Exit, which under
            // Mono closes the window without FormClosed) is ended here, so that it does not outlive the run.
            var responder = BrowserForm.MDNSProcess;
            if (responder != null && !responder.HasExited) responder.Kill();
        }

        // Posts to the message loop of the thread that made it, as WindowsFormsSynchronizationContext does
        // for the program's one UI thread; Mono's posts to the first UI thread of the process for good,
        // so each test's form thread has this one instead.
        private sealed class ThreadContext : SynchronizationContext
        {
            private readonly Control _control = new Control();

            public ThreadContext()
            {
                // The handle is made on the form thread that builds this context, so BeginInvoke
                // and Invoke run callbacks there.
                _control.CreateControl();
            }

            public override void Post(SendOrPostCallback callback, object state)
            {
                _control.BeginInvoke(callback, state);
            }

            public override void Send(SendOrPostCallback callback, object state)
            {
                _control.Invoke(callback, state);
            }
        }

        public static TControl Find<TControl>(Form form, string name) where TControl : Control
        {
            // Searches nested controls; a missing name throws IndexOutOfRangeException.
            return (TControl)form.Controls.Find(name, true)[0];
        }

        // The rows of a list view, each its columns joined by " | ".
        public static string[] Rows(Form form, string name)
        {
            return Find<ListView>(form, name).Items.Cast<ListViewItem>()
                .Select(item => string.Join(" | ", item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(sub => sub.Text)))
                .ToArray();
        }

        // Where a point of the named control's client area is on the screen.
        public Point OnScreen(string name, Func<Control, Point> at)
        {
            return Get(form =>
            {
                var control = Find<Control>(form, name);
                return control.PointToScreen(at(control));
            });
        }

        // Clicks there with xdotool, as a user does: button 1 is the left one, 3 the right one.
        public static void Click(Point screen, int button)
        {
            // Screen coordinates on the running X display; a failing xdotool fails the test.
            var xdotool = Process.Start(new ProcessStartInfo("xdotool", "mousemove " + screen.X + " " + screen.Y + " click " + button) { UseShellExecute = false });
            xdotool.WaitForExit();
            Assert.Equal(0, xdotool.ExitCode);
        }
    }

    // Services advertised over mDNS by Debian's python3-zeroconf (advertise.py) while the tests run.
    public sealed class Advertiser : IDisposable
    {
        private readonly Process _process;

        public Advertiser()
        {
            var script = Path.Combine(Path.GetDirectoryName(typeof(Advertiser).Assembly.Location), "advertise.py");
            // Each "name|type|port|txt", TXT pairs split by commas; the job tests expect exactly
            // these.
            var services = new[] { "Web Box|_http._tcp|8080|path=/index.html", "Garage Cam|_http._tcp|80|", "Office Printer|_ipp._tcp|631|rp=queue,note=2nd floor" };
            _process = Process.Start(new ProcessStartInfo("/usr/bin/python3", "\"" + script + "\" \"" + string.Join("\" \"", services) + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
            // Browsing starts only once the script says it advertises; any other first line fails
            // the fixture.
            Assert.Equal("advertising", _process.StandardOutput.ReadLine());
        }

        public void Dispose()
        {
            _process.StandardInput.Close();
            _process.WaitForExit();
        }
    }
}

using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AutoSkype.Properties;
using SKYPE4COMLib;
using Xunit;

namespace AutoSkype.Tests
{
    public class Form1Tests : IDisposable
    {
        // Standard input of the stand-in client: the lines a test types.
        class Input : TextReader
        {
            public readonly BlockingCollection<string> Lines = new BlockingCollection<string>();

            public override string ReadLine()
            {
                string line;
                // A timeout of -1 waits until a line arrives, or until adding is completed and
                // nothing is left.
                return Lines.TryTake(out line, -1) ? line : null;
            }
        }

        // Each start shows a new Form1 in one message loop that stays for all tests: Mono's WinForms
        // hands posted work to the first thread that ran a loop, and its Application.Run does not
        // always end when the form closes. A test begins once the form is shown and the attach that
        // StartSkype makes is done.
        static Control host;
        static Form1 shown;
        const BindingFlags hidden = BindingFlags.NonPublic | BindingFlags.Instance;
        const TCallStatus ringing = TCallStatus.clsRinging, answered = TCallStatus.clsInProgress;
        /// <summary>
        /// The last status reported for each call, written on the UI thread and read from the test
        /// thread.
        /// </summary>
        readonly ConcurrentDictionary<Call, TCallStatus> calls = new ConcurrentDictionary<Call, TCallStatus>();
        Input input;
        Form1 form;
        Form box;

        /// <summary>
        /// CreateControl gives the control a handle so that BeginInvoke works on it, and the event
        /// makes sure host is set before any test uses it.
        /// </summary>
        static Form1Tests()
        {
            var ready = new ManualResetEventSlim();
            Control loop = null;
            new Thread(() =>
            {
                loop = new Control();
                loop.CreateControl();
                ready.Set();
                Application.Run();
            }) { IsBackground = true }.Start();
            ready.Wait();
            host = loop;
        }

        void Start()
        {
            // Ends the previous input so that a reader blocked on it gets null and stops, instead
            // of taking this test's lines.
            if (input != null) input.Lines.CompleteAdding();
            Console.SetIn(input = new Input());
            shown = null;
            // The form is built and shown on the loop thread, so its handle lives there and the
            // client's posted events run on that loop.
            host.BeginInvoke((Action)(() =>
            {
                var program = new Form1();
                program.Shown += delegate { shown = program; };
                program.Show();
            }));
            // Waits until Shown has fired and the attach state matches StartSkype: attached when
            // the switch is on, unattached when it is off.
            Until(() => (form = shown) != null && On(() => form.WasAttached) == Settings.Default.StartSkype);
            // Only calls rung after this point are recorded, each under its own Call object.
            form._cSP.CallStatus += (call, status) => calls[call] = status;
        }

        T On<T>(Func<T> f)
        {
            return (T)form.Invoke(f);
        }

        void Later(Action a)
        {
            // Returns without waiting, for actions that open a modal question; an Invoke there
            // would block until the question is answered.
            form.BeginInvoke(a);
        }

        NotifyIcon Tray()
        {
            return (NotifyIcon)typeof(Form1).GetField("notifyIcon1", hidden).GetValue(form);
        }

        // Answers the program's Yes/No question as a user would.
        void Answer(string button)
        {
            Form shown = null;
            // Skips the box that was answered last, since it may still be listed, so two questions
            // in a row each get their own answer.
            Until(() => On(() => (shown = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Confirm AutoSkype Close" && f != box)) != null));
            box = shown;
            box.BeginInvoke((Action)(() => box.Controls.OfType<Button>().First(b => b.Text == button).PerformClick()));
        }

        void Type(string line)
        {
            input.Lines.Add(line);
        }

        static void Until(Func<bool> done)
        {
            // Checks first and then sleeps 100 ms between tries, failing after 100 sleeps, which
            // is about ten seconds.
            for (int i = 0; !done(); i++)
            {
                Assert.True(i < 100, "timed out");
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            // A form the test has closed is already disposed; otherwise it is disposed on its own
            // thread.
            if (!form.IsDisposed) form.Invoke((Action)form.Dispose);
            input.Lines.CompleteAdding();
            // Reload drops the values set in memory, including the switches set through the
            // indexer.
            Settings.Default.Reload();
        }

        [Fact]
        public void Start_shows_the_window_and_the_tray_menu()
        {
            Settings.Default.trustUsers = "alice";
            Start();
            Assert.Contains("commas", On(() => form.Controls["richTextBox1"].Text));
            Assert.Equal("Any question? Get help!", On(() => form.Controls["linkLabel1"].Text));
            Assert.Equal("alice", On(() => form.Controls["textBox1"].Text));
            Assert.Equal("Answer 'em", On(() => form.Controls["btnAnswer"].Text));
            Assert.NotNull(Tray().Icon);
            Assert.Equal(new[] { "Restore", "Exit" }, Tray().ContextMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text));
        }

        [Fact]
        public void With_StartSkype_off_attaches_once_the_client_is_started()
        {
            // Set through the indexer because the property has no setter.
            Settings.Default["StartSkype"] = false;
            Start();
            Assert.False(On(() => form._insSP.Client.IsRunning || form.WasAttached));
            Type("start");
            Until(() => On(() => form.WasAttached));
        }

        [Fact]
        public void Starts_the_client_and_closes_when_it_quits_with_StopAtLogoffOrExit_on()
        {
            Start();
            Until(() => On(() => form.WasAttached && form._insSP.Client.IsRunning));
            // With the switch off, the client quitting leaves the form open.
            Settings.Default["StopAtLogoffOrExit"] = false;
            Type("quit");
            Until(() => On(() => !form._insSP.Client.IsRunning));
            Settings.Default["StopAtLogoffOrExit"] = true;
            Type("start");
            Type("quit");
            // With the switch on, the quit brings the close question, and Yes disposes the form.
            Answer("Yes");
            Until(() => form.IsDisposed);
        }

        [Fact]
        public void Trusted_list_is_saved_on_closing_and_shown_at_the_next_start()
        {
            Start();
            On(() => form.Controls["textBox1"].Text = "alice, bob");
            Assert.Equal("alice, bob", Settings.Default.trustUsers);
            Later(form.Close);
            Answer("No");
            // A new Settings reads the stored values, which shows that the list was saved even
            // though the close was declined.
            Until(() => new Settings().trustUsers == "alice, bob");
            On(() => form.Controls["textBox1"].Text = "carol");
            Later(form.Close);
            Answer("Yes");
            Until(() => form.IsDisposed);
            Settings.Default.Reload();
            Start();
            Assert.Equal("carol", On(() => form.Controls["textBox1"].Text));
        }

        [Fact]
        public void Answer_em_sends_the_window_to_the_tray_and_Restore_or_a_double_click_brings_it_back()
        {
            Start();
            Later(((Button)form.Controls["btnAnswer"]).PerformClick);
            Until(() => !On(() => form.Visible));
            Later(Tray().ContextMenuStrip.Items["Restore"].PerformClick);
            Until(() => On(() => form.Visible));
            Later(((Button)form.Controls["btnAnswer"]).PerformClick);
            Until(() => !On(() => form.Visible));
            // OnMouseDoubleClick is protected, so a left double click is raised through
            // reflection.
            Later(() => typeof(NotifyIcon).GetMethod("OnMouseDoubleClick", hidden).Invoke(Tray(), new object[] { new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0) }));
            Until(() => On(() => form.Visible));
        }

        [Fact]
        public void Exit_closes_the_form_only_when_confirmed()
        {
            Start();
            Later(Tray().ContextMenuStrip.Items["Exit"].PerformClick);
            Answer("No");
            Assert.True(On(() => form.Visible));
            Later(Tray().ContextMenuStrip.Items["Exit"].PerformClick);
            Answer("Yes");
            // A confirmed Exit brings a second question, which is also answered Yes.
            Answer("Yes");
            Until(() => form.IsDisposed);
        }

        // Debian's Mono hands no link to the desktop's opener but runs a program found under the
        // link's own name: the test puts its opener there.
        [Fact]
        public void Help_link_opens_the_help_page_and_without_an_opener_nothing_breaks()
        {
            string home = Environment.CurrentDirectory;
            // The current directory becomes a fresh temporary folder that holds a folder named
            // http:.
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "http:")).Parent.FullName;
            try
            {
                Start();
                var link = (LinkLabel)form.Controls["linkLabel1"];
                Action click = () => typeof(LinkLabel).GetMethod("OnLinkClicked", hidden).Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
                // Invoke rethrows any exception, so this first click shows that a missing opener
                // breaks nothing.
                form.Invoke(click);
                // This relative path puts the script inside the http: folder; when run, it creates
                // the file opened.
                File.WriteAllText("http:/www.callhelp.example", "#!/bin/sh\ntouch opened\n");
                System.Diagnostics.Process.Start("chmod", "+x http:/www.callhelp.example").WaitForExit();
                form.Invoke(click);
                Until(() => File.Exists("opened"));
            }
            finally
            {
                Environment.CurrentDirectory = home;
            }
        }

        // Rings a call from each caller and gives each call's status once the program has handled it.
        TCallStatus[] Ring(params string[] callers)
        {
            foreach (string caller in callers) Type("call " + caller);
            Until(() => callers.All(caller => calls.Keys.Any(call => call.PartnerHandle == caller)));
            // Single needs each handle to be rung only once per test, and the match is exact, so
            // Alice and alice are separate calls.
            return On(() => callers.Select(caller => calls.Single(call => call.Key.PartnerHandle == caller).Value).ToArray());
        }

        [Fact]
        public void Calls_from_the_users_in_the_box_are_answered()
        {
            // The names differ in case and are separated by a comma, a newline and spaces, yet all
            // three must match.
            Settings.Default.trustUsers = "Alice, bob\n carol ";
            Start();
            Assert.Equal(new[] { answered, answered, answered, ringing }, Ring("alice", "BOB", "Carol", "dave"));
            On(() => form.Controls["textBox1"].Text = "");
            Assert.Equal(new[] { ringing }, Ring("Alice"));
        }

        [Fact]
        public void CallHandler_answers_ringing_calls_only_from_the_entries_of_the_box()
        {
            // The empty entries between the commas must match no caller.
            Settings.Default.trustUsers = "alice\r\n,,";
            Start();
            Assert.Equal(new[] { answered, ringing }, Ring("alice", "dave"));
            Call dave = calls.Keys.Single(call => call.PartnerHandle == "dave");
            On(() => form.Controls["textBox1"].Text = "alice\r\ndave");
            // Given an in-progress status, CallHandler answers nothing, even though dave is now
            // listed and his call is still ringing.
            form.Invoke((Action)(() => form.CallHandler(dave, answered)));
            Assert.Equal(ringing, On(() => calls[dave]));
            // Given a ringing status, it answers, and the client reports the call as in progress.
            form.Invoke((Action)(() => form.CallHandler(dave, ringing)));
            Assert.Equal(answered, On(() => calls[dave]));
        }
    }
}

// Test helpers: the stand-in server on a root of the test's own, the add-in loaded as the stand-in
// Outlook loads it, and a WinForms loop whose dialogs the test answers.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using ElveRo;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Ribbon;
using Xunit;
using Application = System.Windows.Forms.Application;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElveRo.Tests
{
    public sealed class Server : IDisposable
    {
        public readonly string Root = Temp();
        private readonly Process process;

        /// <summary>Starts the server on a root holding the given folders and files ("a/b.pdf"),
        /// points the add-in at it and signs in.</summary>
        public Server(params string[] entries)
        {
            foreach (var entry in entries)
            {
                var path = Path.Combine(this.Root, entry);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                if (Path.HasExtension(entry)) File.WriteAllText(path, "content of " + entry); else Directory.CreateDirectory(path);
            }
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var dll = Path.Combine(Harness.RepoRoot, "stubs", "Server", "bin", "Debug", "net10.0", "Server.dll");
            this.process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {url} --root \"{this.Root}\"") { UseShellExecute = false, RedirectStandardOutput = true });
            this.process.BeginOutputReadLine();
            Properties.Settings.Default["BaseAddress"] = url;
            Properties.Settings.Default.AccessToken = "";
            for (int i = 0; i < 100 && !ThisAddIn.CheckAccessToken(); i++) Thread.Sleep(200);
            Assert.True(ThisAddIn.CheckAccessToken());
        }

        public string State(string path) { return Path.Combine(this.Root, ".evvetix", path); }

        public void Dispose()
        {
            if (!this.process.HasExited) this.process.Kill();
            this.process.WaitForExit();
        }

        public static string Temp()
        {
            var dir = Path.Combine(Path.GetTempPath(), "elvero-tests", Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            return dir;
        }
    }

    public static class Harness
    {
        private static RibbonBase[] ribbons;

        public static string RepoRoot
        {
            get
            {
                var dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(dir, "ElveRo.slnx"))) dir = Path.GetDirectoryName(dir);
                return dir;
            }
        }

        /// <summary>The add-in's ribbon, created once as the host creates them.</summary>
        public static T Ribbon<T>() where T : RibbonBase
        {
            if (ribbons == null)
            {
                var addIn = new ThisAddIn(new Microsoft.Office.Tools.Outlook.OutlookFactory(), null) { Application = new Microsoft.Office.Interop.Outlook.Application() };
                ribbons = addIn.RequestRibbons().Cast<RibbonBase>().ToArray();
            }
            return ribbons.OfType<T>().Single();
        }

        /// <summary>An API client that sends the stored token.</summary>
        public static T Api<T>() where T : IO.Swagger.Api.ApiBase, new()
        {
            var api = new T();
            api.Configuration.AddDefaultHeader("Authorization", "Bearer " + Properties.Settings.Default.AccessToken);
            return api;
        }

        /// <summary>A draft from alice@example.com whose attachments are files made with the given names.</summary>
        public static MailItem Draft(string to, string subject, string body, params string[] attachments)
        {
            MailItem.MailFolder = Server.Temp();
            var mail = new MailItem { To = to, Subject = subject, Body = body, Sender = new AddressEntry("alice@example.com"), SendUsingAccount = new Account { SmtpAddress = "alice@example.com" } };
            var dir = Server.Temp();
            foreach (var name in attachments)
            {
                File.WriteAllText(Path.Combine(dir, name), "content of " + name);
                mail.Attachments.Add(Path.Combine(dir, name));
            }
            return mail;
        }

        /// <summary>The mail that Send() stored, or null.</summary>
        public static MailItem Sent()
        {
            var dir = Directory.GetDirectories(MailItem.MailFolder).FirstOrDefault();
            return dir == null ? null : MailItem.Load(dir);
        }

        public static string[] Names(MailItem mail)
        {
            return mail.Attachments.Items.Select(a => a.FileName).OrderBy(n => n).ToArray();
        }

        /// <summary>Clicks the ribbon button with the mail's inspector as context.</summary>
        public static List<string> Click(RibbonButton button, MailItem mail, Func<bool> done, Action<Form> answer = null)
        {
            return Run(() => button.PerformClick(new Inspector(mail)), done, answer);
        }

        private static Control ui;
        private static Workers workers;

        /// <summary>The UI thread's context, counting the add-in's BackgroundWorkers that have not ended; kept
        /// by turning off AutoInstall, since each new Control would put Mono's own context in its place.</summary>
        private sealed class Workers : SynchronizationContext
        {
            private readonly SynchronizationContext inner;
            public int Running;

            public Workers(SynchronizationContext inner) { this.inner = inner; }
            public override void Post(SendOrPostCallback d, object state) { this.inner.Post(d, state); }
            public override void Send(SendOrPostCallback d, object state) { this.inner.Send(d, state); }
            public override void OperationStarted() { Interlocked.Increment(ref this.Running); }
            public override void OperationCompleted() { Interlocked.Decrement(ref this.Running); }
        }

        /// <summary>Runs start on the one UI thread of the tests (Mono's timers fail on a second
        /// one), until done() or a message box, and the add-in's workers have ended (two threads
        /// making windows at once crash Mono), or a minute has passed. Each dialog is handed to answer
        /// once; message boxes are closed and their texts returned, as are the errors of answer. What start throws is thrown again.</summary>
        public static List<string> Run(System.Action start, Func<bool> done, Action<Form> answer)
        {
            if (ui == null)
            {
                // Without an input method: Mono creates one per window outside its X lock, which crashed
                // while a worker's dialog and the UI thread met in X at once.
                Environment.SetEnvironmentVariable("MONO_WINFORMS_XIM_STYLE", "disabled");
                var ready = new ManualResetEvent(false);
                // The pointer goes to the screen's corner, where no window opens: Mono has one mouse-hover
                // timer for all threads, and a worker's dialog opening under the pointer stopped it in the
                // UI thread's timer list while that thread read the list, which crashed the test host.
                var thread = new Thread(() => { ui = new Control(); ui.CreateControl(); SynchronizationContext.SetSynchronizationContext(workers = new Workers(SynchronizationContext.Current)); WindowsFormsSynchronizationContext.AutoInstall = false; Cursor.Position = new System.Drawing.Point(Screen.PrimaryScreen.Bounds.Right - 1, Screen.PrimaryScreen.Bounds.Bottom - 1); ready.Set(); Application.Run(); }) { IsBackground = true };
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                ready.WaitOne();
            }
            var messages = new List<string>();
            var finished = new ManualResetEvent(false);
            Exception error = null;
            ui.BeginInvoke(new System.Action(() =>
            {
                var seen = new HashSet<Form>();
                var deadline = DateTime.Now.AddMinutes(1);
                var starter = new System.Windows.Forms.Timer { Interval = 100 };
                starter.Tick += (s, e) => { starter.Stop(); try { start(); } catch (Exception ex) { error = ex; } };
                starter.Start();
                var timer = new System.Windows.Forms.Timer { Interval = 200 };
                var quiet = 0;
                timer.Tick += (s, e) =>
                {
                    foreach (var form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        if (form.Visible && seen.Add(form))
                        {
                            form.BeginInvoke(new System.Action(() =>
                            {
                                var text = form.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                                if (text != null) { lock (messages) messages.Add((string)text.GetValue(form)); form.Close(); }
                                else try { answer?.Invoke(form); } catch (Exception ex) { lock (messages) messages.Add(ex.ToString()); }
                            }));
                        }
                    }
                    // Two quiet ticks in a row: a worker's completion, posted as it ends, has run.
                    bool over;
                    try { over = error != null || messages.Count > 0 || done(); }
                    catch (Exception) { over = false; } // done() looked while the stand-in was writing the mail
                    quiet = over && workers.Running == 0 ? quiet + 1 : 0;
                    if (quiet == 2 || DateTime.Now > deadline) { timer.Stop(); finished.Set(); }
                };
                timer.Start();
            }));
            finished.WaitOne();
            if (error != null) throw error;
            return messages;
        }

        public static T Control<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        public static void Click(Form form, string button)
        {
            Control<Button>(form, button).PerformClick();
        }

        /// <summary>Checks the choice and selects the tree node with that path ("Docs/a.pdf", whose
        /// folder is open already), then OK.</summary>
        public static void Choose(Form form, string choice, string node = null)
        {
            if (choice == null) return;
            Control<RadioButton>(form, choice).Checked = true;
            var tree = Control<TreeView>(form, "treeViewFolders");
            var nodes = tree.Nodes;
            foreach (var name in (node ?? "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                tree.SelectedNode = nodes.Cast<TreeNode>().Single(n => n.Text == name);
                nodes = tree.SelectedNode.Nodes;
            }
            Click(form, "buttonOK");
        }
    }
}

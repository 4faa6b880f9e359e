// Stand-in Outlook program, not Outlook: loads the add-in DLL as Outlook loads an add-in and shows what
// it registers: its ribbon buttons in a main (Explorer) window with the stored mail, a compose window
// and a read window.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Outlook;
using Microsoft.Office.Tools.Ribbon;
using Application = Microsoft.Office.Interop.Outlook.Application;

namespace StandInOutlook
{
    /// <summary>
    /// Unlike Outlook, this loads the first concrete OutlookAddInBase subclass from one assembly
    /// and lists only mail stored as mail.json folders under MailFolder. It shows ribbon buttons as
    /// a File menu or a strip of buttons. If the add-in fails to load, the error is printed and the
    /// windows open without it.
    /// </summary>
    static class Program
    {
        public static string Me = "me@localhost";
        public static readonly Application App = new Application();
        static RibbonBase[] ribbons = new RibbonBase[0];
        static int open;

        [STAThread]
        static int Main(string[] args)
        {
            string cmd = null, dir = null;
            var o = new Dictionary<string, string>();
            var attach = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                string a = args[i], v = i + 1 < args.Length ? args[i + 1] : null;
                if (a == "compose" && cmd == null) cmd = a;
                else if (a == "read" && cmd == null && v != null) { cmd = a; dir = v; i++; }
                else if (a == "--attach" && v != null) { attach.Add(v); i++; }
                else if (a.StartsWith("--") && v != null && "account mail addin to cc bcc subject body".Split(' ').Contains(a.Substring(2))) { o[a.Substring(2)] = v; i++; }
                else
                {
                    Console.Error.WriteLine("usage: Outlook.exe [--account ADDRESS] [--mail DIR] [--addin PATH] [compose [--to A] [--cc A] [--bcc A] [--subject S] [--body B] [--attach FILE]... | read MAILDIR]");
                    return 2;
                }
            }
            Func<string, string> get = k => o.TryGetValue(k, out var v) ? v : null;
            Me = get("account") ?? Me;
            MailItem.MailFolder = get("mail") ?? "mail";
            System.Windows.Forms.Application.EnableVisualStyles();
            try
            {
                var type = Assembly.LoadFrom(get("addin") ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ElveRo.dll")).GetTypes().First(t => t.IsSubclassOf(typeof(OutlookAddInBase)) && !t.IsAbstract);
                // The add-in gets a null service provider, where VSTO hands it a real one.
                var addIn = (OutlookAddInBase)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { new OutlookFactory(), null }, null);
                addIn.Application = App;
                ribbons = addIn.RequestRibbons().OfType<RibbonBase>().ToArray();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Add-in not loaded: " + e + (e as ReflectionTypeLoadException)?.LoaderExceptions.FirstOrDefault());
            }
            if (cmd == "read")
                Show(new MailForm(MailItem.Load(dir), false));
            else if (cmd == "compose")
            {
                var m = NewMail();
                m.To = get("to"); m.CC = get("cc"); m.BCC = get("bcc"); m.Subject = get("subject"); m.Body = get("body");
                foreach (var f in attach) m.Attachments.Add(f);
                Show(new MailForm(m, true));
            }
            else Show(new ExplorerForm());
            System.Windows.Forms.Application.Run();
            return 0;
        }

        public static MailItem NewMail() => new MailItem { Sender = new AddressEntry(Me), SendUsingAccount = new Account { SmtpAddress = Me } };

        public static void Show(Form form)
        {
            open++;
            form.FormClosed += (s, e) =>
            {
                if (--open > 0)
                    return;
                // Ends once the add-in's own windows (a Wait window after a send) have closed as well.
                var timer = new Timer { Interval = 100, Enabled = true };
                timer.Tick += (t, a) => { if (System.Windows.Forms.Application.OpenForms.Count == 0) System.Windows.Forms.Application.ExitThread(); };
            };
            form.Show();
        }

        // The buttons of the ribbons of a window type, whose Context is the window and whose Load is raised
        // as it opens: as in Outlook, the one Explorer has the add-in's instances, and each compose or read
        // window its own.
        public static RibbonButton[] Ribbon(string type, object window)
        {
            var rs = ribbons.Where(r => r.RibbonType == "Microsoft.Outlook." + type).ToArray();
            if (type != "Explorer")
                rs = rs.Select(r => (RibbonBase)Activator.CreateInstance(r.GetType(), true)).ToArray();
            foreach (var r in rs)
            {
                r.Context = window;
                Try(r.PerformLoad);
            }
            return rs.SelectMany(r => r.Buttons).ToArray();
        }

        public static void Try(System.Action a)
        {
            try { a(); }
            catch (Exception e) { MessageBox.Show(e.ToString(), "Add-in error"); }
        }
    }

    class ExplorerForm : Form
    {
        readonly Explorer explorer = new Explorer();
        readonly ListView list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };

        public ExplorerForm()
        {
            Text = "Inbox - " + Program.Me + " - Outlook (stand-in)";
            Size = new Size(800, 500);
            list.Columns.Add("From", 220);
            list.Columns.Add("Subject", 380);
            list.Columns.Add("Received", 150);
            list.SelectedIndexChanged += (s, e) =>
            {
                explorer.Selection.Items.Clear();
                explorer.Selection.Items.AddRange(list.SelectedItems.Cast<ListViewItem>().Select(i => i.Tag));
            };
            list.ItemActivate += (s, e) => Open();
            var file = new ToolStripMenuItem("File");
            foreach (var rb in Program.Ribbon("Explorer", explorer))
                file.DropDownItems.Add(rb.Label, null, (s, e) => Program.Try(() => rb.PerformClick(explorer))).Tag = rb;
            file.DropDownOpening += (s, e) =>
            {
                foreach (ToolStripItem i in file.DropDownItems)
                    i.Text = ((RibbonButton)i.Tag).Label;
            };
            var menu = new MenuStrip();
            menu.Items.Add(file);
            menu.Items.Add("New mail", null, (s, e) => Program.Show(new MailForm(Program.NewMail(), true)));
            menu.Items.Add("Open", null, (s, e) => Open());
            menu.Items.Add("Refresh", null, (s, e) => Reload());
            Controls.Add(list);
            Controls.Add(menu);
            MainMenuStrip = menu;
            // Outlook shows new mail as it arrives; this list rereads the folder only on
            // activation or Refresh, and it skips any folder whose mail.json fails to load.
            Activated += (s, e) => Reload();
            Reload();
        }

        void Open()
        {
            foreach (ListViewItem i in list.SelectedItems)
                Program.Show(new MailForm((MailItem)i.Tag, false));
        }

        void Reload()
        {
            var sel = list.SelectedItems.Count > 0 ? list.SelectedItems[0].Name : null;
            list.BeginUpdate();
            list.Items.Clear();
            if (Directory.Exists(MailItem.MailFolder))
                foreach (var d in Directory.GetDirectories(MailItem.MailFolder).Where(d => File.Exists(Path.Combine(d, "mail.json"))).OrderByDescending(d => d))
                    try
                    {
                        var m = MailItem.Load(d);
                        list.Items.Add(new ListViewItem(new[] { m.Sender?.Address, m.Subject, File.GetLastWriteTime(Path.Combine(d, "mail.json")).ToString("g") }) { Tag = m, Name = d }).Selected = d == sel;
                    }
                    catch (Exception) { }
            list.EndUpdate();
        }
    }

    class MailForm : Form
    {
        readonly MailItem mail;
        readonly Inspector inspector;
        readonly bool compose;
        readonly TextBox[] boxes;
        readonly ListBox files = new ListBox { Dock = DockStyle.Fill };
        int shown = -1;
        string shownBody;

        public MailForm(MailItem mail, bool compose)
        {
            this.mail = mail;
            this.compose = compose;
            Size = new Size(760, 600);
            var grid = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2 };
            grid.ColumnStyles.Add(new ColumnStyle());
            grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            boxes = (compose ? "To CC BCC Subject Body" : "From To CC Subject Body").Split(' ').Select(n =>
            {
                var b = new TextBox { ReadOnly = !compose, Dock = DockStyle.Fill, Multiline = n == "Body", ScrollBars = ScrollBars.Vertical };
                grid.RowStyles.Add(b.Multiline ? new RowStyle(SizeType.Percent, 100) : new RowStyle());
                grid.Controls.Add(new Label { Text = n, AutoSize = true, Anchor = AnchorStyles.Left });
                grid.Controls.Add(b);
                return b;
            }).ToArray();
            grid.RowStyles.Add(new RowStyle(SizeType.Absolute, 90));
            grid.Controls.Add(new Label { Text = "Attachments", AutoSize = true });
            grid.Controls.Add(files);

            inspector = new Inspector(mail);
            Program.App.Inspectors.Items.Add(inspector);
            var strip = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            if (compose)
                strip.Controls.Add(NewButton("Attach file...", Attach, null));
            foreach (var rb in Program.Ribbon(compose ? "Mail.Compose" : "Mail.Read", inspector))
                strip.Controls.Add(NewButton(rb.Label, () => { Push(); Program.Try(() => rb.PerformClick(inspector)); }, rb));
            Controls.Add(grid);
            Controls.Add(strip);

            var timer = new Timer { Interval = 300, Enabled = true };
            // Outlook shows ribbon label changes at once; here labels and item changes are polled
            // every 300 ms, so a change made by the add-in appears within that interval.
            timer.Tick += (s, e) =>
            {
                // Outlook closes a compose window once its mail has been sent.
                if (compose && mail.Sent)
                {
                    Close();
                    return;
                }
                foreach (Control b in strip.Controls)
                    if (b.Tag is RibbonButton rb)
                        b.Text = rb.Label;
                if (shown != mail.Version)
                    Reload();
            };
            FormClosed += (s, e) => { timer.Dispose(); Program.App.Inspectors.Items.Remove(inspector); };
            Reload();
        }

        Control NewButton(string text, System.Action click, object tag)
        {
            var b = new Button { Text = text, AutoSize = true, Tag = tag };
            b.Click += (s, e) => click();
            return b;
        }

        void Attach()
        {
            using (var d = new OpenFileDialog { Multiselect = true })
                if (d.ShowDialog(this) == DialogResult.OK)
                {
                    Push();
                    foreach (var f in d.FileNames)
                        mail.Attachments.Add(f);
                }
        }

        // Puts the edited fields into the item; Body only when edited, since setting it rewrites HTMLBody.
        void Push()
        {
            if (!compose)
                return;
            mail.To = boxes[0].Text;
            mail.CC = boxes[1].Text;
            mail.BCC = boxes[2].Text;
            mail.Subject = boxes[3].Text;
            if (boxes[4].Text != shownBody)
                mail.Body = boxes[4].Text;
            shown = mail.Version;
        }

        void Reload()
        {
            shown = mail.Version;
            var v = new[] { compose ? mail.To : mail.Sender?.Address, compose ? mail.CC : mail.To, compose ? mail.BCC : mail.CC, mail.Subject, mail.Body };
            for (int i = 0; i < 5; i++)
                boxes[i].Text = v[i] ?? "";
            shownBody = boxes[4].Text;
            files.Items.Clear();
            foreach (var a in mail.Attachments.Items.ToArray())
                files.Items.Add(a.FileName + " (" + a.Size + " bytes)");
            Text = (string.IsNullOrEmpty(mail.Subject) ? "Untitled" : mail.Subject) + " - Message (stand-in)";
        }
    }
}

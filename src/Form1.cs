/*
 * Keeps a tray window attached to the running Skype client through Skype4COM and automatically
 * answers ringing calls from handles listed in the text box. The text box is bound to the
 * trustUsers setting. The constructor subscribes to attachment and call events, and the Load
 * handler then requests attachment and can start the client. Closing asks for confirmation and
 * saves the settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using SKYPE4COMLib;

namespace AutoSkype
{
    public class Form1 : Form
    {
        private IContainer components;
        private TextBox textBox1;
        private Button btnAnswer;
        private NotifyIcon notifyIcon1;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem Restore;
        private ToolStripMenuItem Exit;
        private RichTextBox richTextBox1;
        private LinkLabel linkLabel1;

        public bool WasAttached = false;
        public string okUsers = string.Empty;

        /// <summary>
        /// Both fields hold the same object, one typed as the interface and one as the class.
        /// </summary>
        public Skype _insSP = null;
        public SkypeClass _cSP = null;

        public Form1()
        {
            InitializeComponent();
            _cSP = new SkypeClass();
            _insSP = _cSP;
            // These handlers are subscribed in the constructor, so they are in place before Load
            // calls Attach.
            _cSP.AttachmentStatus += AttchmentHandler;
            _cSP.CallStatus += CallHandler;
            Closing += new CancelEventHandler(myCancelHandler);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(typeof (Form1));
            textBox1 = new System.Windows.Forms.TextBox();
            btnAnswer = new System.Windows.Forms.Button();
            notifyIcon1 = new System.Windows.Forms.NotifyIcon(components);
            contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(components);
            Restore = new System.Windows.Forms.ToolStripMenuItem();
            Exit = new System.Windows.Forms.ToolStripMenuItem();
            richTextBox1 = new System.Windows.Forms.RichTextBox();
            linkLabel1 = new System.Windows.Forms.LinkLabel();
            contextMenuStrip1.SuspendLayout();
            SuspendLayout();

            textBox1.BackColor = System.Drawing.SystemColors.Window;
            textBox1.DataBindings.Add(new System.Windows.Forms.Binding("Text", global::AutoSkype.Properties.Settings.Default, "trustUsers", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            textBox1.Location = new System.Drawing.Point(12, 158);
            textBox1.Multiline = true;
            textBox1.Name = "textBox1";
            textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            textBox1.Size = new System.Drawing.Size(367, 73);
            textBox1.TabIndex = 1;
            textBox1.Text = global::AutoSkype.Properties.Settings.Default.trustUsers;
            textBox1.MouseDown += new System.Windows.Forms.MouseEventHandler(textBox1_MouseDown);
            btnAnswer.Location = new System.Drawing.Point(214, 237);
            btnAnswer.Name = "btnAnswer";
            btnAnswer.Size = new System.Drawing.Size(142, 23);
            btnAnswer.TabIndex = 7;
            btnAnswer.Text = "Answer 'em";
            btnAnswer.UseVisualStyleBackColor = true;
            btnAnswer.Click += new System.EventHandler(btnAnswer_Click);
            notifyIcon1.ContextMenuStrip = contextMenuStrip1;
            notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
            notifyIcon1.Text = "AutoSkype";
            notifyIcon1.Visible = true;
            notifyIcon1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(notifyIcon1_MouseDoubleClick);
            contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            Restore,
            Exit});
            contextMenuStrip1.Name = "contextMenuStrip1";
            contextMenuStrip1.Size = new System.Drawing.Size(113, 48);
            Restore.Name = "Restore";
            Restore.Size = new System.Drawing.Size(112, 22);
            Restore.Text = "Restore";
            Restore.Click += new System.EventHandler(Restore_Click);
            Exit.Name = "Exit";
            Exit.Size = new System.Drawing.Size(112, 22);
            Exit.Text = "Exit";
            Exit.Click += new System.EventHandler(Exit_Click);
            richTextBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            richTextBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            richTextBox1.ForeColor = System.Drawing.Color.Blue;
            richTextBox1.Location = new System.Drawing.Point(17, 15);
            richTextBox1.Name = "richTextBox1";
            richTextBox1.ReadOnly = true;
            richTextBox1.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.None;
            richTextBox1.Size = new System.Drawing.Size(361, 137);
            richTextBox1.TabIndex = 8;
            richTextBox1.Text = resources.GetString("richTextBox1.Text");
            linkLabel1.AutoSize = true;
            linkLabel1.Location = new System.Drawing.Point(14, 115);
            linkLabel1.Name = "linkLabel1";
            linkLabel1.Size = new System.Drawing.Size(120, 13);
            linkLabel1.TabIndex = 9;
            linkLabel1.TabStop = true;
            linkLabel1.Text = "Any question? Get help!";
            linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(linkLabel1_LinkClicked);
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(392, 289);
            Controls.Add(linkLabel1);
            Controls.Add(richTextBox1);
            Controls.Add(btnAnswer);
            Controls.Add(textBox1);
            MaximumSize = new System.Drawing.Size(400, 316);
            Name = "Form1";
            Text = "AutoSkype";
            MinimumSizeChanged += new System.EventHandler(Form1_MinimumSizeChanged);
            Load += new System.EventHandler(Example_Initialize);
            contextMenuStrip1.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();

        }

        public void AttchmentHandler(TAttachmentStatus status)
        {
            if (status == TAttachmentStatus.apiAttachAvailable)
            {
                try
                {
                    // Failures are swallowed, so the handler just waits for later status events.
                    _cSP.Attach(7, true);
                    return;
                }
                catch
                {
                }
            }

            if (status == TAttachmentStatus.apiAttachSuccess)
            {
                try
                {
                    Application.DoEvents();
                    _insSP.Attach(7, false);
                }
                catch
                {
                }

                // This is set even if the Attach above throws. It lets a later loss of the client
                // close the form only after a successful attachment.
                WasAttached = true;
                return;
            }

            if (status == TAttachmentStatus.apiAttachNotAvailable)
            {
                if (Properties.Settings.Default.StopAtLogoffOrExit)
                {
                    if (WasAttached)
                    {
                        Close();
                    }
                }
            }
        }

        public void CallHandler(Call call, TCallStatus status)
        {
            // The partner handle is lowercased, and only the ringing state is checked against the
            // list.
            if (status == TCallStatus.clsRinging && Answer_em(call.PartnerHandle.ToLower()))
            {
                call.Answer();
            }
        }

        private bool Answer_em(string caller)
        {
            // The list is read from the text box on every call, so edits apply at once. With the
            // text "alice, Bob\n", the caller "bob" matches the trimmed, lowercased "bob". Empty
            // text gives one empty entry.
            string[] TrustUsers = textBox1.Text.Split(new Char[] { ',', '\n' });

            foreach (string c in TrustUsers)
            {
                if (caller.ToLower().Trim() == c.ToLower().Trim())
                {
                    return true;
                }
            }
            return false;
        }

        public void Example_Initialize(Object sender, EventArgs e)
        {
            try
            {
                _cSP.Attach(7, false);
            }
            catch
            {
            }

            if (global::AutoSkype.Properties.Settings.Default.StartSkype)
            {
                try
                {
                    if (_insSP.Client.IsRunning == false)
                        _insSP.Client.Start(false, true);
                }
                catch
                {
                }
            }
        }

        private void btnAnswer_Click(object sender, EventArgs e)
        {
            // This only hides the window, and calls are still answered from the event.
            Hide();
        }

        private void textBox1_MouseDown(object sender, MouseEventArgs e)
        {
        }

        private void notifyIcon1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            Show();
            WindowState = FormWindowState.Normal;
        }

        private void Restore_Click(object sender, EventArgs e)
        {
            Show();
            WindowState = FormWindowState.Normal;
        }

        private void Exit_Click(object sender, EventArgs e)
        {
            DialogResult result = MessageBox.Show("Are you sure you want quit AutoSkype?", "Confirm AutoSkype Close",MessageBoxButtons.YesNo, MessageBoxIcon.Question);

            if (result == DialogResult.Yes)
            {
                Close();
            }
        }
        private void myCancelHandler(Object sender, CancelEventArgs e)
        {
            DialogResult result = MessageBox.Show("Are you sure you want quit AutoSkype?", "Confirm AutoSkype Close",MessageBoxButtons.YesNo, MessageBoxIcon.Question);

            if (result == DialogResult.No)
            {
                e.Cancel = true;
            }

            // Settings are saved whether or not the close is cancelled.
            Properties.Settings.Default.Save();
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("http://www.callhelp.example");
            }
            catch (System.Exception)
            {
            }
        }
        private void Form1_MinimumSizeChanged(object sender, EventArgs e)
        {
            // The window is restored by double-clicking the tray icon or choosing Restore.
            Hide();
        }
    }
}

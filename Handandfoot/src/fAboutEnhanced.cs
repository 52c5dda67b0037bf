/*
 * A fixed-size dialog that fills two read-only rich text boxes when it is constructed: one lists
 * features, the other lists dated release notes. LoadContent builds both through AppendFeature and
 * AppendReleaseNote. Those helpers set SelectionFont before each AppendText, so each appended run
 * takes the font chosen just before it. The link label hands a mail target to the shell. The Close
 * button, which is also the Accept button so Enter works too, closes the form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Hand_and_foot
{
    public class fAboutEnhanced : Form
    {
        private IContainer components;
        private RichTextBox rtbFeatures;
        private RichTextBox rtbReleaseNotes;
        private LinkLabel lnkFeedback;
        private Button btnClose;
        private Label lblDivider;

        public fAboutEnhanced()
        {
            InitializeComponent();
            // Must run after InitializeComponent, because LoadContent writes into the rich text
            // boxes that InitializeComponent creates.
            LoadContent();
        }

        private void LoadContent()
        {
            // ----- Features -----
            rtbFeatures.SelectionFont = new System.Drawing.Font(
                rtbFeatures.Font.FontFamily, 12, System.Drawing.FontStyle.Bold);
            // The SelectionFont set just above applies to the text appended next, so this heading
            // comes out 12-point bold.
            rtbFeatures.AppendText("Enhanced Mode Features\n\n");

            AppendFeature("Live Scores",
                "See scores update in real-time as players meld cards — not just at round end.");

            AppendFeature("Player Rejoin",
                "If you disconnect mid-game, rejoin and pick up exactly where you left off. " +
                "Your cards, melds, and scores are all restored from the server.");

            AppendFeature("Server-Verified Scoring",
                "Scores are calculated on the server for accuracy. All players see " +
                "consistent, authoritative scores after every turn.");

            AppendFeature("Better Sync",
                "Granular server updates keep all players in sync throughout the game. " +
                "No more score drift or stale data between turns.");

            // ----- Release Notes -----
            rtbReleaseNotes.SelectionFont = new System.Drawing.Font(
                rtbReleaseNotes.Font.FontFamily, 12, System.Drawing.FontStyle.Bold);
            rtbReleaseNotes.AppendText("Release Notes\n\n");

            AppendReleaseNote("3/29/2026",
                "Enhanced rejoin: auto-deals cards if player missed the deal; draws from shoe when rejoining on your turn.\n" +
                "Live score updates after every turn for all players.\n" +
                "Undo now immediately updates the score display.\n" +
                "Fixed black 3s scoring (was -5, now correct 100/500 pts).\n" +
                "Added 7 red 3s jackpot (5000 pts) to server scoring.");

            AppendReleaseNote("3/28/2026",
                "Server-authoritative scoring via ScoringHelper.\n" +
                "Granular CardsDealt endpoint prevents score overwrites during deal.\n" +
                "Async logging via ConcurrentQueue removes hidden synchronization.");

            AppendReleaseNote("3/3/2026",
                "Fixed bug that would allow player into foot even though round points not achieved.");
        }

        private void AppendFeature(string title, string description)
        {
            // Each feature is two runs: a 10-point bold bulleted title, then a 9.5-point regular
            // indented description followed by a blank line.
            rtbFeatures.SelectionFont = new System.Drawing.Font(
                rtbFeatures.Font.FontFamily, 10, System.Drawing.FontStyle.Bold);
            rtbFeatures.AppendText("  •  " + title + "\n");

            rtbFeatures.SelectionFont = new System.Drawing.Font(
                rtbFeatures.Font.FontFamily, 9.5f, System.Drawing.FontStyle.Regular);
            rtbFeatures.AppendText("      " + description + "\n\n");
        }

        private void AppendReleaseNote(string date, string notes)
        {
            rtbReleaseNotes.SelectionFont = new System.Drawing.Font(
                rtbReleaseNotes.Font.FontFamily, 10, System.Drawing.FontStyle.Bold);
            rtbReleaseNotes.AppendText("  " + date + "\n");

            rtbReleaseNotes.SelectionFont = new System.Drawing.Font(
                rtbReleaseNotes.Font.FontFamily, 9.5f, System.Drawing.FontStyle.Regular);

            // Notes arrive as one string separated by \n. Each piece is trimmed and becomes its
            // own bullet, so five lines in one call give five bullets under one date heading. An
            // empty piece would still produce a bare bullet.
            foreach (var line in notes.Split('\n'))
            {
                rtbReleaseNotes.AppendText("    •  " + line.Trim() + "\n");
            }

            // A blank line separates this date group from the next one.
            rtbReleaseNotes.AppendText("\n");
        }

        private void lnkFeedback_LinkClicked(object sender,
            LinkLabelLinkClickedEventArgs e)
        {
            // UseShellExecute lets the shell route the mailto target to the registered mail
            // handler instead of trying to start it as an executable file.
            System.Diagnostics.Process.Start(
                new System.Diagnostics.ProcessStartInfo("mailto:feedback@mail.example")
                    { UseShellExecute = true });
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// LinkArea(24, 21) makes only the 21 characters starting at index 24 of the label text
        /// clickable. That is the part after the "Questions or feedback?" prompt and its two
        /// spaces.
        /// </summary>
        private void InitializeComponent()
        {
            this.rtbFeatures = new RichTextBox();
            this.rtbReleaseNotes = new RichTextBox();
            this.lnkFeedback = new LinkLabel();
            this.btnClose = new Button();
            this.lblDivider = new Label();
            this.SuspendLayout();
            //
            // rtbFeatures
            //
            this.rtbFeatures.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.rtbFeatures.BackColor = SystemColors.Window;
            this.rtbFeatures.BorderStyle = BorderStyle.None;
            this.rtbFeatures.Font = new Font("Segoe UI", 9.5F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.rtbFeatures.Location = new Point(16, 16);
            this.rtbFeatures.Name = "rtbFeatures";
            this.rtbFeatures.ReadOnly = true;
            this.rtbFeatures.ScrollBars = RichTextBoxScrollBars.Vertical;
            this.rtbFeatures.Size = new Size(450, 220);
            this.rtbFeatures.TabIndex = 0;
            this.rtbFeatures.TabStop = false;
            this.rtbFeatures.Text = "";
            //
            // lblDivider
            //
            this.lblDivider.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.lblDivider.BorderStyle = BorderStyle.Fixed3D;
            this.lblDivider.Location = new Point(16, 244);
            this.lblDivider.Name = "lblDivider";
            this.lblDivider.Size = new Size(450, 2);
            this.lblDivider.TabIndex = 3;
            //
            // rtbReleaseNotes
            //
            this.rtbReleaseNotes.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.rtbReleaseNotes.BackColor = SystemColors.Window;
            this.rtbReleaseNotes.BorderStyle = BorderStyle.None;
            this.rtbReleaseNotes.Font = new Font("Segoe UI", 9.5F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.rtbReleaseNotes.Location = new Point(16, 254);
            this.rtbReleaseNotes.Name = "rtbReleaseNotes";
            this.rtbReleaseNotes.ReadOnly = true;
            this.rtbReleaseNotes.ScrollBars = RichTextBoxScrollBars.Vertical;
            this.rtbReleaseNotes.Size = new Size(450, 230);
            this.rtbReleaseNotes.TabIndex = 1;
            this.rtbReleaseNotes.TabStop = false;
            this.rtbReleaseNotes.Text = "";
            //
            // lnkFeedback
            //
            this.lnkFeedback.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.lnkFeedback.AutoSize = true;
            this.lnkFeedback.Font = new Font("Segoe UI", 9.5F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lnkFeedback.Location = new Point(16, 502);
            this.lnkFeedback.Name = "lnkFeedback";
            this.lnkFeedback.Size = new Size(300, 17);
            this.lnkFeedback.TabIndex = 4;
            this.lnkFeedback.TabStop = true;
            this.lnkFeedback.Text = "Questions or feedback?  feedback@mail.example";
            this.lnkFeedback.LinkArea = new LinkArea(24, 21);
            this.lnkFeedback.LinkClicked += new LinkLabelLinkClickedEventHandler(this.lnkFeedback_LinkClicked);
            //
            // btnClose
            //
            this.btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnClose.Location = new Point(382, 496);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(84, 30);
            this.btnClose.TabIndex = 2;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new EventHandler(this.btnClose_Click);
            //
            // fAboutEnhanced
            //
            this.AcceptButton = this.btnClose;
            this.AutoScaleDimensions = new SizeF(7F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(482, 538);
            this.Controls.Add(this.rtbFeatures);
            this.Controls.Add(this.lblDivider);
            this.Controls.Add(this.rtbReleaseNotes);
            this.Controls.Add(this.lnkFeedback);
            this.Controls.Add(this.btnClose);
            this.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "fAboutEnhanced";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "About Enhanced Mode";
            this.ResumeLayout(false);
        }
    }
}

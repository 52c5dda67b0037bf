/*
 * A help window that shows a fixed list of command line switches in a read-only rich text box.
 * OnLoad fills the text through CommandLineHelpText, which just reads and writes the box's Text,
 * and then briefly raises the window above others.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Hand_and_foot
{
    public class fCommandLineHelp : Form
    {
        private IContainer components;
        private RichTextBox rtbHelp;

        public fCommandLineHelp()
        {
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // The verbatim string keeps its line breaks and indentation as typed, including the
            // leading blank line.
            this.CommandLineHelpText = (@"
Command Line Help

Some form of command line arguments can be used to start Hand and Foot with specific options.

-help
    Displays this help text.

-xpos <value>
    Sets the horizontal position of the main window on the screen.

-ypos <value>
    Sets the vertical position of the main window on the screen.

-scale <value>
    Sets the scale of the screen

-autologin
    Automatically logs in the user with the saved credentials.

-prename <value>
    Sets the autologin config modifier

");
            //-----------------------------------------------------------
            // Put the help window in front of everything.
            //-----------------------------------------------------------
            this.TopMost = true;
            // Switching TopMost on and straight back off lifts the window above other windows once
            // without leaving it pinned there.
            this.BringToFront();
            this.TopMost = false;

        }

        /// <summary>
        /// Hidden serialization keeps the designer from writing this property's value into
        /// InitializeComponent.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string CommandLineHelpText
        {
            get
            {
                return rtbHelp.Text;
            }
            set
            {
                rtbHelp.Text = value;
            }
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(fCommandLineHelp));
            this.rtbHelp = new RichTextBox();
            this.SuspendLayout();
            //
            // rtbHelp
            //
            this.rtbHelp.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.rtbHelp.BorderStyle = BorderStyle.None;
            this.rtbHelp.Location = new Point(12, 12);
            this.rtbHelp.Name = "rtbHelp";
            this.rtbHelp.ReadOnly = true;
            this.rtbHelp.Size = new Size(483, 426);
            this.rtbHelp.TabIndex = 0;
            this.rtbHelp.Text = "";
            //
            // fCommandLineHelp
            //
            this.AutoScaleDimensions = new SizeF(7F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(507, 450);
            this.Controls.Add(this.rtbHelp);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Name = "fCommandLineHelp";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Command Line Help";
            this.ResumeLayout(false);
        }

    }  //class fCommandLineHelp

}  //namespace Hand_and_foot

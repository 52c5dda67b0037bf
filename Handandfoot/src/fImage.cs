namespace Hand_and_foot
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// fImage
    /// </summary>
    public class fImage : Form
    {
        /// <summary>
        /// Borderless, topmost splash window that shows an image and then hides or closes itself
        /// after the timer interval.
        /// </summary>
        private IContainer components;
        private System.Windows.Forms.Timer TimerClose;

        /// <summary>
        /// fImage
        /// </summary>
        public fImage()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// fImage
        /// </summary>
        public fImage(
          Image image,
          bool hideOnClose)
        : this()
        {
            this.HideOnClose = hideOnClose;
            // Pixels in the image matching the form's background colour are shown as see-through.
            this.TransparencyKey = this.BackColor;
            this.Image = image;
            // The window takes the image's size; a null image throws here.
            this.Size = this.Image.Size;

            this.BackgroundImage = this.Image;

            this.DoubleBuffered = true;
        }

        private bool HideOnClose
        { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Image Image
        { get; set; }

        #region setup
        /// <summary>
        /// OnLoad
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The timer starts on first load; a form that was hidden and shown again is
            // rescheduled in OnVisibleChanged.
            this.TimerClose.Start();
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (this.Visible && !this.TimerClose.Enabled)
                this.TimerClose.Start();
        }

        /// <summary>
        /// OnClosing
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
        }

        /// <summary>
        /// Timer close handler
        /// </summary>
        private void TimerCloseHandler(object? sender, EventArgs e)
        {
            // A hidden form can be shown again; a closed one is disposed. The timer stops at Hide,
            // so a form shown again gets the full interval.
            if(this.HideOnClose)
            {
                this.TimerClose.Stop();
                this.Hide();
            }
            else
            {
                this.Close();
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if(disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }
        #endregion

        private void InitializeComponent()
        {
            this.components = new Container();
            this.TimerClose = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // TimerClose
            // 
            this.TimerClose.Interval = 3000;
            this.TimerClose.Tick += this.TimerCloseHandler;
            // 
            // fImage
            // 
            this.AutoScaleDimensions = new SizeF(7F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(800, 450);
            this.ControlBox = false;
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "fImage";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "fImage";
            this.TopMost = true;
            this.ResumeLayout(false);
        }
    }
}

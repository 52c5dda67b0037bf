/*
 * Draws a Label's background and a single line of text itself. The text is placed horizontally by
 * the column part of TextAlign, centred vertically, and then shifted by VerticalOffset pixels.
 * OnPaint asks CreateStringFormatFromContentAlignment for a StringFormat, reads only its
 * horizontal Alignment to get x, and disposes it when done. Changing VerticalOffset invalidates
 * the control so the new offset is drawn on the next paint.
 */
using System.ComponentModel;

namespace Hand_and_foot
{
    public class customLabel : Label
    {
        /// <summary>
        /// Pixels added to the vertically centred text position; positive values move the text down
        /// and negative values move it up.
        /// </summary>
        private int verticalOffset = 0;
        /// <summary>
        /// Stays null unless something assigns it; Dispose checks for null before disposing it.
        /// </summary>
        private IContainer? components = null;

        public customLabel()
        {
            InitializeComponent();
        }

        [Browsable(true)]
        [Category("Layout")]
        [Description("Vertical offset of the text.")]
        [DefaultValue(false)]
        public new bool AutoSize { get => base.AutoSize; set { base.AutoSize = value; } }
        /// <summary>
        /// Hidden serialization means a value set in the designer is not written out. The setter
        /// invalidates, so a change shows on the next paint.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int VerticalOffset
        {
            get { return verticalOffset; }
            set { verticalOffset = value; Invalidate(); }
        }

        public void NudgedLabel()
        {
            // UserPaint with optimized double buffering and all painting in WM_PAINT lets OnPaint
            // draw the whole control without a separate background erase.
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
            AutoSize = false;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            int x;
            StringFormat format;
            // The rectangle fill below runs after base painting and covers the whole client area,
            // so only the text drawn here stays visible.
            base.OnPaint(e);

            // Fill the background.
            using (Brush brush = new SolidBrush(BackColor))
            {
                e.Graphics.FillRectangle(brush, ClientRectangle);
            }

            // Make a StringFormat object for drawing.
            format = CreateStringFormatFromContentAlignment(TextAlign);
            try
            {
                // Measure the text to position it.
                SizeF siz = e.Graphics.MeasureString(Text, Font);

                // Near alignment leaves x at 0. Example: Width 150 and measured width 90 give x =
                // 30 for Center and 60 for Far. Text wider than the control gives a negative x.
                x = 0;
                if (format.Alignment == StringAlignment.Center)
                {
                    x = (Width - (int)siz.Width) / 2;
                }
                else if (format.Alignment == StringAlignment.Far)
                {
                    x = Width - (int)siz.Width;
                }

                // Vertical placement ignores the row part of TextAlign and always centres.
                // Example: Height 31, measured height 25 and offset 2 give y = (31 - 25) / 2 + 2 =
                // 5.
                int y = (Height - (int)siz.Height) / 2 + verticalOffset;

                // Draw the text.
                using (Brush textBrush = new SolidBrush(ForeColor))
                {
                    // DrawString gets a point and no StringFormat, so the format's no-wrap and
                    // ellipsis settings do not affect this call.
                    e.Graphics.DrawString(Text, Font, textBrush, new PointF(x, y));
                }
            }
            finally
            {
                // Runs even when measuring or drawing throws, so the StringFormat created above is
                // always released.
                format?.Dispose();
            }
        }

        /// <summary>
        /// Maps the column of a ContentAlignment to Alignment and its row to LineAlignment. For
        /// example, BottomRight gives Far and Far, and MiddleLeft gives Near and Center. It turns
        /// off wrapping and trims with an ellipsis. The caller owns the returned object and must
        /// dispose it.
        /// </summary>
        private static StringFormat CreateStringFormatFromContentAlignment(ContentAlignment align)
        {
            StringFormat format = new();

            switch (align)
            {
                case ContentAlignment.TopLeft:
                case ContentAlignment.MiddleLeft:
                case ContentAlignment.BottomLeft:
                    format.Alignment = StringAlignment.Near;
                    break;
                case ContentAlignment.TopCenter:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.BottomCenter:
                    format.Alignment = StringAlignment.Center;
                    break;
                case ContentAlignment.TopRight:
                case ContentAlignment.MiddleRight:
                case ContentAlignment.BottomRight:
                    format.Alignment = StringAlignment.Far;
                    break;
            }

            switch (align)
            {
                case ContentAlignment.TopLeft:
                case ContentAlignment.TopCenter:
                case ContentAlignment.TopRight:
                    format.LineAlignment = StringAlignment.Near;
                    break;
                case ContentAlignment.MiddleLeft:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.MiddleRight:
                    format.LineAlignment = StringAlignment.Center;
                    break;
                case ContentAlignment.BottomLeft:
                case ContentAlignment.BottomCenter:
                case ContentAlignment.BottomRight:
                    format.LineAlignment = StringAlignment.Far;
                    break;
            }

            format.FormatFlags = StringFormatFlags.NoWrap;
            format.Trimming = StringTrimming.EllipsisCharacter;

            return format;
        }

        protected override void Dispose(bool disposing)
        {
            // Only the managed components container is released here. The base call handles the
            // rest of the control's disposal.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets the control's starting size (150 by 31), an 18 pt bold Segoe UI font and a fixed
        /// size. Layout is suspended while these are applied.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            // 
            // customLabel
            // 
            Name = "Nudgable label";
            Size = new Size(150, 31);
            Font = new Font("Segoe UI", 18F, FontStyle.Bold, GraphicsUnit.Point);
            AutoSize = false;
            ResumeLayout(false);
        }
    }
}

// STAND-IN for unvell.D2DLib, the Direct2D renderer library the game window draws with (not served
// here, and Direct2D is Windows only). It offers only the members MyCanvas and fUI call and draws
// them with System.Drawing, so the game screen shows under Mono.
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace unvell.D2DLib
{
    /// <summary>A bitmap the device made; it keeps its own copy of the pixels.</summary>
    public sealed class D2DBitmap : IDisposable
    {
        internal D2DBitmap(Bitmap pixels) => Pixels = pixels;

        internal Bitmap Pixels { get; }

        public int Width => Pixels.Width;
        public int Height => Pixels.Height;

        public void Dispose() => Pixels.Dispose();
    }

    /// <summary>The device of one control: it makes bitmaps for that control's drawing.</summary>
    public sealed class D2DDevice
    {
        private readonly Control _owner;

        internal D2DDevice(Control owner) => _owner = owner;

        /// <summary>Follows the control's size; the next frame is drawn at that size.</summary>
        public void Resize() => _owner.Invalidate();

        public D2DBitmap CreateBitmapFromGDIBitmap(Bitmap bitmap)
            => new D2DBitmap(bitmap.Clone(new Rectangle(0, 0, bitmap.Width, bitmap.Height), PixelFormat.Format32bppPArgb));
    }

    /// <summary>The drawing surface handed to OnRender for one frame.</summary>
    public sealed class D2DGraphics
    {
        private readonly Graphics _g;
        private readonly Stack<GraphicsState> _saved = new();

        internal D2DGraphics(Graphics g) => _g = g;

        public void Clear(Color color) => _g.Clear(color);

        /// <summary>Draws the bitmap stretched into dest, at the given opacity (0 to 1).</summary>
        public void DrawBitmap(D2DBitmap bitmap, RectangleF dest, float opacity = 1f)
        {
            if (bitmap == null || opacity <= 0f) return;
            if (opacity >= 1f)
            {
                _g.DrawImage(bitmap.Pixels, dest);
                return;
            }
            using var attributes = new ImageAttributes();
            attributes.SetColorMatrix(new ColorMatrix { Matrix33 = opacity });
            var points = new[] { dest.Location, new PointF(dest.Right, dest.Top), new PointF(dest.Left, dest.Bottom) };
            _g.DrawImage(bitmap.Pixels, points, new RectangleF(0, 0, bitmap.Width, bitmap.Height), GraphicsUnit.Pixel, attributes);
        }

        public void PushTransform() => _saved.Push(_g.Save());

        public void PopTransform() => _g.Restore(_saved.Pop());

        /// <summary>Rotates what is drawn next by angle degrees around center.</summary>
        public void RotateTransform(float angle, PointF center)
        {
            _g.TranslateTransform(center.X, center.Y);
            _g.RotateTransform(angle);
            _g.TranslateTransform(-center.X, -center.Y);
        }
    }
}

namespace unvell.D2DLib.WinForm
{
    /// <summary>A control that draws each frame through OnRender.</summary>
    public class D2DControl : Control
    {
        public D2DControl()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer, true);
            Device = new D2DDevice(this);
        }

        public D2DDevice Device { get; }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.InterpolationMode = InterpolationMode.Bilinear;
            var g = new D2DGraphics(e.Graphics);
            g.Clear(BackColor);
            OnRender(g);
        }

        protected virtual void OnRender(D2DGraphics g)
        {
        }
    }
}

using hfLogic;
using unvell.D2DLib;
using unvell.D2DLib.WinForm;

namespace Hand_and_foot
{
    /// <summary>
    /// The game screen: draws gameObjects in list order, each from d2dbitmap_list[image_index] at its
    /// position, anchored by its justify, with its scale, alpha and angle, all times Draw_scale.
    /// </summary>
    public class MyCanvas : D2DControl
    {
        public List<GO> gameObjects { get; set; } = new();

        /// <summary>Device bitmaps in the same order as the game logic's bitmap_list.</summary>
        public List<D2DBitmap> d2dbitmap_list { get; } = new();

        public float Draw_scale { get; set; } = 1f;

        /// <summary>How many frames were drawn; the FPS readout counts it.</summary>
        public long RenderCount { get; private set; }

        protected override void OnRender(D2DGraphics g)
        {
            foreach (var go in gameObjects ?? new List<GO>())
            {
                if (go == null || go.alpha <= 0f || go.image_index < 0 || go.image_index >= d2dbitmap_list.Count)
                    continue;
                var bmp = d2dbitmap_list[go.image_index];
                if (bmp == null)
                    continue;

                float w = bmp.Width * go.scale, h = bmp.Height * go.scale;
                var (ax, ay) = AnchorFor(go.justify, w, h);
                var dest = new RectangleF((go.xpos - ax) * Draw_scale, (go.ypos - ay) * Draw_scale, w * Draw_scale, h * Draw_scale);
                if (go.angle != 0f)
                {
                    g.PushTransform();
                    g.RotateTransform(go.angle, new PointF(go.xpos * Draw_scale, go.ypos * Draw_scale));
                    g.DrawBitmap(bmp, dest, Math.Min(1f, go.alpha));
                    g.PopTransform();
                }
                else
                {
                    g.DrawBitmap(bmp, dest, Math.Min(1f, go.alpha));
                }
            }
            RenderCount++;
        }

        // The point of the scaled image that (xpos, ypos) marks, as GO.HitTest reads justify.
        private static (float x, float y) AnchorFor(GoJustify justify, float w, float h) => justify switch
        {
            GoJustify.TopLeft => (0f, 0f),
            GoJustify.TopMiddle => (w / 2f, 0f),
            GoJustify.TopRight => (w, 0f),
            GoJustify.CenterLeft => (0f, h / 2f),
            GoJustify.CenterRight => (w, h / 2f),
            GoJustify.BottomLeft => (0f, h),
            GoJustify.BottomMiddle => (w / 2f, h),
            GoJustify.BottomRight => (w, h),
            _ => (w / 2f, h / 2f),
        };
    }
}

namespace Hand_and_foot.Properties
{
    /// <summary>The client's own resources (Properties/Resources.resx).</summary>
    internal static class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
            => resourceMan ??= new global::System.Resources.ResourceManager("Hand_and_foot.Properties.Resources", typeof(Resources).Assembly);

        /// <summary>The splash image.</summary>
        internal static System.Drawing.Bitmap HandAndFoot => (System.Drawing.Bitmap)ResourceManager.GetObject("HandAndFoot");
    }
}

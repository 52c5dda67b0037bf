using Core.Extensions;
using Core.Forms.Extensions;

namespace Hand_and_foot
{
    /// <summary>Shows a download's progress; runs Perform once it is shown.</summary>
    public partial class fProgress : Form
    {
        public fProgress()
        {
            InitializeComponent();
        }

        /// <summary>The work to run when the window is shown; it closes the window when done.</summary>
        public Func<Task> Perform { get; set; }

        protected override async void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (Perform == null) return;
            try
            {
                await Perform();
            }
            catch (Exception ex)
            {
                label_status.Text = "Failed: " + ex.Message;
            }
        }

        public void Update(long bytesReceived, long totalBytes, double percent, double bytesPerSecond)
        {
            this.InvokeIfNeeded(() =>
            {
                progressBar.Value = (int)Math.Max(0, Math.Min(100, percent));
                label_status.Text = totalBytes > 0
                    ? $"{bytesReceived.ToComputerSize()} of {totalBytes.ToComputerSize()}  {bytesPerSecond.ToTransferRate()}"
                    : $"{bytesReceived.ToComputerSize()}  {bytesPerSecond.ToTransferRate()}";
            });
        }
    }
}

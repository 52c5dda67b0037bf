/*
 * Dialog that asks GameServiceProxy to mail a new password to the trimmed e-mail in its text box.
 * An empty e-mail is refused before any call. A false reply is shown as a likely unregistered
 * address and an exception as its message, both keeping the dialog open; a true reply shows a
 * notice, sets DialogResult.OK and closes.
 */
using Core.Web;

namespace Hand_and_foot
{
    /// <summary>Asks the server to mail a new password to the player's e-mail.</summary>
    public partial class fUserPasswordReset : Form
    {
        private readonly GameServiceProxy gsp;

        /// <summary>
        /// A caller can prefill the box through the setter, and the getter trims, so spaces typed
        /// around the address are never sent.
        /// </summary>
        public string EMail
        {
            get => textBox_email.Text.Trim();
            set => textBox_email.Text = value;
        }

        public fUserPasswordReset(GameServiceProxy gsp)
        {
            this.gsp = gsp;
            InitializeComponent();
        }

        private async void button_send_Click(object sender, EventArgs e)
        {
            if (EMail.Length == 0)
            {
                label_status.Text = "Enter your e-mail.";
                return;
            }
            try
            {
                if (!await gsp.UserPasswordResetAsync(EMail))
                {
                    label_status.Text = "No mail was sent: is the e-mail registered?";
                    return;
                }
                MessageBox.Show(this, "A new password was mailed to " + EMail + ".", "Password reset", MessageBoxButtons.OK, MessageBoxIcon.Information);
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                label_status.Text = "Reset failed: " + ex.Message;
            }
        }
    }
}

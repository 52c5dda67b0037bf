/*
 * Dialog that checks the new password locally, which must be non-empty and typed the same twice,
 * then has GameServiceProxy swap it for the current one. A false reply is shown as a wrong current
 * password and an exception as its message, both leaving the dialog open to retry. Only a true
 * reply shows a notice, sets DialogResult.OK and closes.
 */
using Core.Web;

namespace Hand_and_foot
{
    /// <summary>Changes the signed-in player's password; the current one must be given.</summary>
    public partial class fUserPasswordChange : Form
    {
        private readonly GameServiceProxy gsp;

        public string UserName = string.Empty;

        public fUserPasswordChange(GameServiceProxy gsp)
        {
            this.gsp = gsp;
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // UserName must be set before the form loads, since it is appended to the title only
            // once here; a later change never reaches the title.
            Text += " - " + UserName;
        }

        private async void button_change_Click(object sender, EventArgs e)
        {
            if (textBox_password.Text.Length == 0 || textBox_password.Text != textBox_confirm.Text)
            {
                label_status.Text = "Enter the new password twice.";
                return;
            }
            try
            {
                if (!await gsp.UserPasswordUpdateAsync(textBox_current.Text, textBox_password.Text))
                {
                    label_status.Text = "The current password is wrong.";
                    return;
                }
                MessageBox.Show(this, "Your password was changed.", "Password", MessageBoxButtons.OK, MessageBoxIcon.Information);
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                label_status.Text = "Change failed: " + ex.Message;
            }
        }
    }
}

/*
 * Dialog that registers a player in two server calls: it first asks whether the trimmed e-mail is
 * already a login and stops if so, then sends e-mail, display name and password. Blank fields and
 * unequal passwords are caught before any call, and each failure goes to the status label with the
 * dialog left open. On success the e-mail is kept in EMail for the caller before DialogResult.OK
 * closes the form.
 */
using Core.Web;

namespace Hand_and_foot
{
    /// <summary>Registers a new player: the e-mail is the login and must not be taken yet.</summary>
    public partial class fUserRegister : Form
    {
        private readonly GameServiceProxy gsp;

        /// <summary>The registered e-mail, for the login window.</summary>
        public string EMail = string.Empty;

        public fUserRegister(GameServiceProxy gsp)
        {
            this.gsp = gsp;
            InitializeComponent();
        }

        private async void button_register_Click(object sender, EventArgs e)
        {
            string email = textBox_email.Text.Trim();
            string name = textBox_displayName.Text.Trim();
            if (email.Length == 0 || name.Length == 0 || textBox_password.Text.Length == 0)
            {
                label_status.Text = "Fill in e-mail, display name and password.";
                return;
            }
            // The passwords are compared untrimmed, so a trailing space in only one box counts as
            // a mismatch.
            if (textBox_password.Text != textBox_confirm.Text)
            {
                label_status.Text = "The passwords do not match.";
                return;
            }
            try
            {
                if (await gsp.UserCheckNameExists(email))
                {
                    label_status.Text = "That e-mail is already registered.";
                    return;
                }
                if (!await gsp.UserRegisterAsync(email, name, textBox_password.Text))
                {
                    label_status.Text = "The server did not accept the registration.";
                    return;
                }
                EMail = email;
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                label_status.Text = "Registration failed: " + ex.Message;
            }
        }
    }
}

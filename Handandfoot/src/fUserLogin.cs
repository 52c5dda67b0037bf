/*
 * Sign-in dialog that checks credentials with the server, loads the current user's e-mail, display
 * name and id into public fields for the caller, and keeps or clears a remembered login in the
 * shared Settings. OnLoad prefills the boxes, OnShown may sign in at once, and both that path and
 * the button go through LoginAsync.
 */
using System.Security.Cryptography;
using System.Text;
using Core;
using Core.Web;

namespace Hand_and_foot
{
    /// <summary>
    /// Login: signs in through GameServiceProxy.TokenCreateAsync (which also opens the hub
    /// connection), remembers the login in the settings file when asked, and opens registration
    /// and password reset.
    /// </summary>
    public partial class fUserLogin : Form
    {
        private readonly GameServiceProxy gsp;
        private readonly Settings settings;

        public int x_loc = -1;
        public int y_loc = -1;
        public bool AutoLogin;
        public string EMail = string.Empty;
        public string DisplayName = string.Empty;
        public Guid UserId = Guid.Empty;

        public fUserLogin(GameServiceProxy gsp, Settings settings)
        {
            this.gsp = gsp;
            this.settings = settings;
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Either coordinate at zero or more switches to manual placement, and a negative one
            // is clamped, so x_loc -1 with y_loc 200 puts the form at (0, 200).
            if (x_loc >= 0 || y_loc >= 0)
            {
                StartPosition = FormStartPosition.Manual;
                Location = new Point(Math.Max(0, x_loc), Math.Max(0, y_loc));
            }
            // The remembered login fills the boxes; "my_email" is the settings file's default.
            if (settings.email != new Settings().email)
            {
                textBox_email.Text = settings.email;
                textBox_password.Text = PasswordRead();
                checkBox_remember.Checked = true;
            }
        }

        protected override async void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // OnShown runs once the form is visible, so the status text can be seen. Auto sign-in
            // needs both boxes filled, which before showing only OnLoad does.
            if (AutoLogin && textBox_email.Text.Length > 0 && textBox_password.Text.Length > 0)
                await LoginAsync();
        }

        private async void button_login_Click(object sender, EventArgs e) => await LoginAsync();

        private async Task LoginAsync()
        {
            string email = textBox_email.Text.Trim();
            if (email.Length == 0 || textBox_password.Text.Length == 0)
            {
                label_status.Text = "Enter your e-mail and password.";
                return;
            }
            // The button stays disabled while the requests run, so a second click cannot start
            // another sign-in; finally re-enables it on every path.
            button_login.Enabled = false;
            label_status.Text = "Signing in...";
            try
            {
                if (!await gsp.TokenCreateAsync(email, textBox_password.Text))
                {
                    label_status.Text = "Wrong e-mail or password.";
                    return;
                }
                // The fields are filled before Remember so screen_name gets the server's display
                // name; the remembered e-mail is the trimmed typed one, not me.Email.
                var me = await gsp.UserGetCurrentAsync();
                EMail = me.Email;
                DisplayName = me.DisplayName;
                UserId = me.Id;
                Remember(email);
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                label_status.Text = "Login failed: " + ex.Message;
            }
            finally
            {
                button_login.Enabled = true;
            }
        }

        private void Remember(string email)
        {
            // With the box unticked, e-mail and screen name fall back to a fresh Settings'
            // defaults and the password is cleared. The file is saved either way, so unticking
            // forgets an earlier remembered login.
            var fresh = new Settings();
            settings.email = checkBox_remember.Checked ? email : fresh.email;
            settings.screen_name = checkBox_remember.Checked ? DisplayName : fresh.screen_name;
            settings.passwordEncrypted = checkBox_remember.Checked
                ? Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(textBox_password.Text), null, DataProtectionScope.CurrentUser))
                : string.Empty;
            settings.Save();
        }

        private string PasswordRead()
        {
            try
            {
                // The password was stored by Remember as Base64 of the DPAPI blob for the current
                // Windows user.
                return settings.passwordEncrypted.Length == 0 ? string.Empty
                    : Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(settings.passwordEncrypted), null, DataProtectionScope.CurrentUser));
            }
            catch (CryptographicException)
            {
                // A blob that cannot be decrypted, such as one saved by another Windows user,
                // yields an empty password box instead of an error.
                return string.Empty;
            }
        }

        private void button_register_Click(object sender, EventArgs e)
        {
            using var register = Factory.Resolve<fUserRegister>();
            // After a successful registration the new e-mail is copied in and the password box
            // cleared, so the user types the password again.
            if (register.ShowDialog(this) == DialogResult.OK)
            {
                textBox_email.Text = register.EMail;
                textBox_password.Text = string.Empty;
                label_status.Text = "Registered. Enter your password to sign in.";
            }
        }

        private void button_reset_Click(object sender, EventArgs e)
        {
            using var reset = Factory.Resolve<fUserPasswordReset>();
            // The reset dialog starts with whatever e-mail is typed here; its result is not used.
            reset.EMail = textBox_email.Text.Trim();
            reset.ShowDialog(this);
        }
    }
}

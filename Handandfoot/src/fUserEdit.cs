/*
 * Profile dialog: the caller fills UserId, UserName and DisplayName, and Save checks the trimmed
 * boxes and sends them to the server. Only after the server accepts does it copy the e-mail and
 * display name into the shared DemiGod and close with OK.
 */
using Core.Web;
using Models.DTO;

namespace Hand_and_foot
{
    /// <summary>Edits the signed-in player's profile; the new display name goes to DemiGod too.</summary>
    public partial class fUserEdit : Form
    {
        private readonly GameServiceProxy gsp;
        private readonly DemiGod god;

        public Guid UserId;

        /// <summary>
        /// Maps to the e-mail box; the getter trims but the setter stores the value as given.
        /// </summary>
        public string UserName
        {
            get => textBox_email.Text.Trim();
            set => textBox_email.Text = value;
        }

        public string DisplayName
        {
            get => textBox_displayName.Text.Trim();
            set => textBox_displayName.Text = value;
        }

        public fUserEdit(GameServiceProxy gsp, DemiGod god)
        {
            this.gsp = gsp;
            this.god = god;
            InitializeComponent();
        }

        private async void button_save_Click(object sender, EventArgs e)
        {
            if (DisplayName.Length == 0 || UserName.Length == 0)
            {
                label_status.Text = "E-mail and display name cannot be empty.";
                return;
            }
            try
            {
                // A false reply and an exception both leave the dialog open with the reason in the
                // status label, so DemiGod is untouched until the server says yes.
                if (!await gsp.UserUpdateAsync(new UserUpdateRequest { Id = UserId, DisplayName = DisplayName, Email = UserName }))
                {
                    label_status.Text = "The server did not accept the change (is the e-mail taken?).";
                    return;
                }
                god.DisplayName = DisplayName;
                god.EMail = UserName;
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                label_status.Text = "Saving failed: " + ex.Message;
            }
        }
    }
}

/*
 * Dialog that collects a trimmed table name and a set of rule flags. It closes with OK only once
 * the name is non-blank, and the caller then reads TableName and Options.
 */
using Models;

namespace Hand_and_foot
{
    /// <summary>Names a new table and picks its rule options; the lobby creates it on the server.</summary>
    public partial class fTableCreate : Form
    {
        public fTableCreate()
        {
            InitializeComponent();
        }

        public string TableName => textBox_name.Text.Trim();

        public HandAndFootGameOptions Options
        {
            get
            {
                // Each ticked box ORs in its own flag, so none ticked gives None and, say, the red
                // 3s and pile boxes give Seven_red_3s | Discard_pile_pickup.
                var options = HandAndFootGameOptions.None;
                if (checkBox_red3.Checked) options |= HandAndFootGameOptions.Seven_red_3s;
                if (checkBox_melds.Checked) options |= HandAndFootGameOptions.melds_30_60_90_120;
                if (checkBox_black3.Checked) options |= HandAndFootGameOptions.Black_3s_500_points;
                if (checkBox_pile.Checked) options |= HandAndFootGameOptions.Discard_pile_pickup;
                if (checkBox_hearts.Checked) options |= HandAndFootGameOptions.True_hearts;
                if (checkBox_enhanced.Checked) options |= HandAndFootGameOptions.Enhanced;
                return options;
            }
        }

        private void button_create_Click(object sender, EventArgs e)
        {
            // A name of only spaces trims to length zero and keeps the dialog open; pressing Enter
            // also lands here because this button is the AcceptButton.
            if (TableName.Length == 0)
            {
                label_status.Text = "Give the table a name.";
                return;
            }
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}

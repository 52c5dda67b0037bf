using Core.Web;
using Models;

namespace Hand_and_foot
{
    /// <summary>
    /// Shows the four seats of a table; choosing a free seat (or the player's own, to rejoin) takes
    /// it on the server and fills SeatAssignments with the seat and every seat's name.
    /// </summary>
    public partial class fTableSeat : Form
    {
        private readonly GameServiceProxy gsp;
        private readonly DemiGod god;

        public TableHandAndFoot mytable;
        public SeatAssignments SeatAssignments;

        public fTableSeat(GameServiceProxy gsp, DemiGod god)
        {
            this.gsp = gsp;
            this.god = god;
            InitializeComponent();
        }

        private Button[] SeatButtons => new[] { button_seat0, button_seat1, button_seat2, button_seat3 };

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Text += " - " + mytable?.Name;
            for (int seat = 0; seat < 4; seat++)
            {
                var player = mytable.PlayerForSeat(seat);
                bool mine = player.PlayerId == god.UserId && god.UserId != Guid.Empty;
                bool free = player.PlayerId == Guid.Empty;
                SeatButtons[seat].Tag = seat;
                SeatButtons[seat].Enabled = free || mine;
                SeatButtons[seat].Text = $"Seat {seat + 1} (Team {seat % 2 + 1}): " + (free ? "free" : player.DisplayName);
            }
        }

        private async void button_seat_Click(object sender, EventArgs e)
        {
            int seat = (int)((Button)sender).Tag;
            try
            {
                mytable = await gsp.TableSitAsync(mytable.Id, seat, god.UserId, god.DisplayName);
                SeatAssignments.Seat = seat;
                SeatAssignments.SeatDisplayName1 = SeatName(0);
                SeatAssignments.SeatDisplayName2 = SeatName(1);
                SeatAssignments.SeatDisplayName3 = SeatName(2);
                SeatAssignments.SeatDisplayName4 = SeatName(3);
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                label_status.Text = "Could not take the seat: " + ex.Message;
            }
        }

        // An empty seat has no name, so SeatAssignments.Count counts the seated players.
        private string SeatName(int seat)
        {
            var player = mytable.PlayerForSeat(seat);
            return player.PlayerId == Guid.Empty ? string.Empty : player.DisplayName;
        }
    }
}

/*
 * Shows one player's game statistics, fetched from the game service, and lets the player refresh
 * them or reset them. The caller must set pid, gsp and disp_name before the form loads, because
 * Stats_Load shows the name and fetches stats for pid through gsp. read_stats fills the labels
 * from one service call and derives the average score and quit count. reset_stats fetches the
 * current totals into all_stats, sends them back negated, then reads them again to update the
 * display.
 */
using Core.Web;
using Models;
using Models.DTO;
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Timers;

namespace Hand_and_foot
{
    public partial class Stats : Form
    {
        public Guid pid;
        public GameServiceProxy gsp;
        public string disp_name;
        /// <summary>
        /// Holds the latest totals fetched by get_stats, or null when that fetch failed; only
        /// reset_stats reads it.
        /// </summary>
        GameStatsHandAndFoot all_stats;
        public Stats()
        {
            InitializeComponent();

        }

        private void Stats_Load(object sender, EventArgs e)
        {
            this.label_name.Text = this.disp_name;
            this.read_stats();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            this.CenterToParent();
        }

        /// <summary>
        /// Declared async void so the load and button handlers can start it without awaiting. Every
        /// exception is caught here, so a failure from the call or while filling the labels shows a
        /// message box.
        /// </summary>
        private async void read_stats()
        {
            try
            {
                GameStatsHandAndFoot stats = await this.gsp.StatsGetAsync(this.pid);

                this.label_stat_started.Text = "Games Started  : " + stats.GamesStarted.ToString();
                this.label_stat_wins.Text = "Game  wins     : " + stats.Wins.ToString();
                this.label_stat_losses.Text = "Games losses   : " + stats.Losses.ToString();
                this.label_stat_rounds.Text = "Rnds Completed : " + stats.RoundsPlayed.ToString();
                this.label_stat_round_wins.Text = "Rnds Won       : " + stats.RoundsWon.ToString();
                this.label_stat_foot.Text = "Foot Views     : " + stats.FootViewed.ToString();
                // The average counts only finished games and shows 0 when there are none, rather
                // than dividing by zero. For example, a total score of 1250 over 3 wins and 2
                // losses shows 250.
                if ((stats.Wins + stats.Losses) != 0)
                    this.label_stat_gamescore.Text = "avg game score : " + (stats.TotalGameScore / (stats.Wins + stats.Losses)).ToString();
                else
                    this.label_stat_gamescore.Text = "avg game score : 0";
                // Started games that ended in neither a win nor a loss count as quit, so 10
                // started, 4 wins and 3 losses give 3.
                this.label_stat_games_quit.Text = "Games Quit     : " + (stats.GamesStarted - (stats.Wins + stats.Losses)).ToString();
                this.label_stat_unknown.Text = " New stat comming soon";
            }
            catch
            {
                MessageBox.Show("No stats check back after another round");
            }
        }

        public void button_refresh_Click(object sender, EventArgs e)
        {
            this.read_stats();
        }

        /// <summary>
        /// Leaves the result in all_stats rather than returning it, and sets null on any failure so
        /// the caller can check.
        /// </summary>
        private async Task get_stats()
        {
            try
            {
                GameStatsHandAndFoot stats = await this.gsp.StatsGetAsync(this.pid);

                this.all_stats = stats;
            }
            catch
            {
                this.all_stats = null;
            }
        }

        private async void reset_stats()
        {
            await this.get_stats();
            // Nothing is sent if the current totals could not be fetched.
            if (this.all_stats == null)
                return;

            // Each total is replaced by its negation, so 12 wins become -12, and the request
            // carries these negated values.
            this.all_stats.GamesStarted = -this.all_stats.GamesStarted;
            this.all_stats.Wins = -this.all_stats.Wins;
            this.all_stats.Losses = -this.all_stats.Losses;
            this.all_stats.RoundsPlayed = -this.all_stats.RoundsPlayed;
            this.all_stats.RoundsWon = -this.all_stats.RoundsWon;
            this.all_stats.FootViewed = -this.all_stats.FootViewed;
            this.all_stats.TotalGameScore = -this.all_stats.TotalGameScore;
            // The arguments follow the request's own order, with GamesStarted after
            // TotalGameScore, plus a final true flag.
            StatsUpdateRequest put_stats = new StatsUpdateRequest(this.pid,
                                            this.all_stats.Wins, this.all_stats.Losses, this.all_stats.RoundsPlayed, this.all_stats.RoundsWon,
                                            this.all_stats.FootViewed, this.all_stats.TotalGameScore, this.all_stats.GamesStarted, true);

            try
            {
                await this.gsp.StatsUpdateAsync(put_stats);
            }
            catch
            {
                // On failure the labels are not read again, so they keep the values from before
                // the reset.
                MessageBox.Show("Stats could not be reset, try again later");
                return;
            }
            // Reading again after the update shows the totals the service now holds.
            this.read_stats();
        }

        private void button_reset_Click(object sender, EventArgs e)
        {
            this.reset_stats();
        }
    }
}

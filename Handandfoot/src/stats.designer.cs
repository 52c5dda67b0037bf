namespace Hand_and_foot
{
    partial class Stats
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Stats));
            this.panel_stats = new System.Windows.Forms.Panel();
            this.label_stat_started = new System.Windows.Forms.Label();
            this.label_stat_unknown = new System.Windows.Forms.Label();
            this.label_stat_games_quit = new System.Windows.Forms.Label();
            this.label_stat_gamescore = new System.Windows.Forms.Label();
            this.label_stat_foot = new System.Windows.Forms.Label();
            this.label_stat_round_wins = new System.Windows.Forms.Label();
            this.label_stat_rounds = new System.Windows.Forms.Label();
            this.label_stat_losses = new System.Windows.Forms.Label();
            this.label_stat_wins = new System.Windows.Forms.Label();
            this.label_name = new System.Windows.Forms.Label();
            this.button_refresh = new System.Windows.Forms.Button();
            this.button_reset = new System.Windows.Forms.Button();
            this.panel_stats.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel_stats
            // 
            this.panel_stats.BackColor = System.Drawing.SystemColors.ControlLight;
            this.panel_stats.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panel_stats.Controls.Add(this.label_stat_started);
            this.panel_stats.Controls.Add(this.label_stat_unknown);
            this.panel_stats.Controls.Add(this.label_stat_games_quit);
            this.panel_stats.Controls.Add(this.label_stat_gamescore);
            this.panel_stats.Controls.Add(this.label_stat_foot);
            this.panel_stats.Controls.Add(this.label_stat_round_wins);
            this.panel_stats.Controls.Add(this.label_stat_rounds);
            this.panel_stats.Controls.Add(this.label_stat_losses);
            this.panel_stats.Controls.Add(this.label_stat_wins);
            this.panel_stats.Controls.Add(this.label_name);
            this.panel_stats.Location = new System.Drawing.Point(12, 24);
            this.panel_stats.Name = "panel_stats";
            this.panel_stats.Size = new System.Drawing.Size(306, 382);
            this.panel_stats.TabIndex = 43;
            // 
            // label_stat_started
            // 
            this.label_stat_started.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label_stat_started.Font = new System.Drawing.Font("Courier New", 12F);
            this.label_stat_started.Location = new System.Drawing.Point(15, 76);
            this.label_stat_started.Name = "label_stat_started";
            this.label_stat_started.Size = new System.Drawing.Size(273, 23);
            this.label_stat_started.TabIndex = 10;
            this.label_stat_started.Text = "Games Started  :";
            // 
            // label_stat_unknown
            // 
            this.label_stat_unknown.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label_stat_unknown.Font = new System.Drawing.Font("Courier New", 12F);
            this.label_stat_unknown.Location = new System.Drawing.Point(15, 333);
            this.label_stat_unknown.Name = "label_stat_unknown";
            this.label_stat_unknown.Size = new System.Drawing.Size(273, 23);
            this.label_stat_unknown.TabIndex = 9;
            this.label_stat_unknown.Text = "?? unknown Stat ??";
            // 
            // label_stat_games_quit
            // 
            this.label_stat_games_quit.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label_stat_games_quit.Font = new System.Drawing.Font("Courier New", 12F);
            this.label_stat_games_quit.Location = new System.Drawing.Point(15, 300);
            this.label_stat_games_quit.Name = "label_stat_games_quit";
            this.label_stat_games_quit.Size = new System.Drawing.Size(273, 23);
            this.label_stat_games_quit.TabIndex = 8;
            this.label_stat_games_quit.Text = "Incomplete games";
            // 
            // label_stat_gamescore
            // 
            this.label_stat_gamescore.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label_stat_gamescore.Font = new System.Drawing.Font("Courier New", 12F);
            this.label_stat_gamescore.Location = new System.Drawing.Point(15, 263);
            this.label_stat_gamescore.Name = "label_stat_gamescore";
            this.label_stat_gamescore.Size = new System.Drawing.Size(273, 23);
            this.label_stat_gamescore.TabIndex = 7;
            this.label_stat_gamescore.Text = "Average game score";
            // 
            // label_stat_foot
            // 
            this.label_stat_foot.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label_stat_foot.Font = new System.Drawing.Font("Courier New", 12F);
            this.label_stat_foot.Location = new System.Drawing.Point(15, 230);
            this.label_stat_foot.Name = "label_stat_foot";
            this.label_stat_foot.Size = new System.Drawing.Size(273, 23);
            this.label_stat_foot.TabIndex = 6;
            this.label_stat_foot.Text = "foot Percentage";
            // 
            // label_stat_round_wins
            // 
            this.label_stat_round_wins.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label_stat_round_wins.Font = new System.Drawing.Font("Courier New", 12F);
            this.label_stat_round_wins.Location = new System.Drawing.Point(15, 199);
            this.label_stat_round_wins.Name = "label_stat_round_wins";
            this.label_stat_round_wins.Size = new System.Drawing.Size(273, 23);
            this.label_stat_round_wins.TabIndex = 5;
            this.label_stat_round_wins.Text = "Rounds Won";
            // 
            // label_stat_rounds
            // 
            this.label_stat_rounds.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label_stat_rounds.Font = new System.Drawing.Font("Courier New", 12F);
            this.label_stat_rounds.Location = new System.Drawing.Point(15, 168);
            this.label_stat_rounds.Name = "label_stat_rounds";
            this.label_stat_rounds.Size = new System.Drawing.Size(273, 23);
            this.label_stat_rounds.TabIndex = 3;
            this.label_stat_rounds.Text = "Rounds played 256";
            // 
            // label_stat_losses
            // 
            this.label_stat_losses.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label_stat_losses.Font = new System.Drawing.Font("Courier New", 12F);
            this.label_stat_losses.Location = new System.Drawing.Point(15, 137);
            this.label_stat_losses.Name = "label_stat_losses";
            this.label_stat_losses.Size = new System.Drawing.Size(273, 23);
            this.label_stat_losses.TabIndex = 2;
            this.label_stat_losses.Text = "loses 256";
            // 
            // label_stat_wins
            // 
            this.label_stat_wins.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label_stat_wins.Font = new System.Drawing.Font("Courier New", 12F);
            this.label_stat_wins.Location = new System.Drawing.Point(15, 107);
            this.label_stat_wins.Name = "label_stat_wins";
            this.label_stat_wins.Size = new System.Drawing.Size(273, 23);
            this.label_stat_wins.TabIndex = 1;
            this.label_stat_wins.Text = "Wins  256";
            // 
            // label_name
            // 
            this.label_name.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label_name.Font = new System.Drawing.Font("Segoe UI", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_name.Location = new System.Drawing.Point(60, 13);
            this.label_name.Name = "label_name";
            this.label_name.Size = new System.Drawing.Size(170, 44);
            this.label_name.TabIndex = 0;
            this.label_name.Text = "Nobody Stats";
            this.label_name.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // button_refresh
            // 
            this.button_refresh.Location = new System.Drawing.Point(29, 436);
            this.button_refresh.Name = "button_refresh";
            this.button_refresh.Size = new System.Drawing.Size(75, 38);
            this.button_refresh.TabIndex = 44;
            this.button_refresh.Text = "Refresh";
            this.button_refresh.UseVisualStyleBackColor = true;
            this.button_refresh.Click += new System.EventHandler(this.button_refresh_Click);
            // 
            // button_reset
            // 
            this.button_reset.Location = new System.Drawing.Point(188, 436);
            this.button_reset.Name = "button_reset";
            this.button_reset.Size = new System.Drawing.Size(75, 38);
            this.button_reset.TabIndex = 45;
            this.button_reset.Text = "Reset";
            this.button_reset.UseVisualStyleBackColor = true;
            this.button_reset.Click += new System.EventHandler(this.button_reset_Click);
            // 
            // Stats
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(330, 497);
            this.Controls.Add(this.button_reset);
            this.Controls.Add(this.button_refresh);
            this.Controls.Add(this.panel_stats);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "Stats";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Stats";
            this.Load += new System.EventHandler(this.Stats_Load);
            this.panel_stats.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.Panel panel_stats;
        private System.Windows.Forms.Label label_stat_started;
        private System.Windows.Forms.Label label_stat_unknown;
        private System.Windows.Forms.Label label_stat_games_quit;
        private System.Windows.Forms.Label label_stat_gamescore;
        private System.Windows.Forms.Label label_stat_foot;
        private System.Windows.Forms.Label label_stat_round_wins;
        private System.Windows.Forms.Label label_stat_rounds;
        private System.Windows.Forms.Label label_stat_losses;
        private System.Windows.Forms.Label label_stat_wins;
        private System.Windows.Forms.Label label_name;
        private System.Windows.Forms.Button button_refresh;
        private System.Windows.Forms.Button button_reset;
    }
}

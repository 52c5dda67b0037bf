namespace Hand_and_foot
{
    partial class fLobby
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton tsbCreate;
        private System.Windows.Forms.ToolStripButton tsbJoin;
        private System.Windows.Forms.ToolStripButton tsbDelete;
        private System.Windows.Forms.ToolStripButton tsbRefresh;
        private System.Windows.Forms.ToolStripButton tsbChangePassword;
        private System.Windows.Forms.ToolStripButton tsbUserEdit;
        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.ColumnHeader column_game;
        private System.Windows.Forms.ColumnHeader column_creator;
        private System.Windows.Forms.ColumnHeader column_players;
        private System.Windows.Forms.ColumnHeader chSeats;
        private System.Windows.Forms.ColumnHeader chStatus;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem tsmCreate;
        private System.Windows.Forms.ToolStripMenuItem tsmDelete;
        private System.Windows.Forms.ToolStripMenuItem tsmJoin;
        private System.Windows.Forms.ToolStripMenuItem tsmRefresh;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel lblReadsCaption;
        private System.Windows.Forms.ToolStripStatusLabel lblReadsValue;
        private System.Windows.Forms.ToolStripStatusLabel lblFailsCaption;
        private System.Windows.Forms.ToolStripStatusLabel lblFailsValue;
        private System.Windows.Forms.ToolStripStatusLabel lblRetriesCaption;
        private System.Windows.Forms.ToolStripStatusLabel lblRetriesValue;
        private System.Windows.Forms.ToolStripStatusLabel lblStatusSpring;
        private System.Windows.Forms.ToolStripButton tsbCleanup;
        private System.Windows.Forms.ToolStripButton tsbAbout;

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(fLobby));
            toolStrip1 = new ToolStrip();
            tsbCreate = new ToolStripButton();
            tsbJoin = new ToolStripButton();
            tsbDelete = new ToolStripButton();
            tsbRefresh = new ToolStripButton();
            tsbChangePassword = new ToolStripButton();
            tsbUserEdit = new ToolStripButton();
            tsbCleanup = new ToolStripButton();
            tsbAbout = new ToolStripButton();
            listView1 = new ListView();
            column_game = new ColumnHeader();
            column_creator = new ColumnHeader();
            column_players = new ColumnHeader();
            chSeats = new ColumnHeader();
            chStatus = new ColumnHeader();
            contextMenuStrip1 = new ContextMenuStrip(components);
            tsmCreate = new ToolStripMenuItem();
            tsmDelete = new ToolStripMenuItem();
            tsmJoin = new ToolStripMenuItem();
            tsmRefresh = new ToolStripMenuItem();
            statusStrip1 = new StatusStrip();
            lblReadsCaption = new ToolStripStatusLabel();
            lblReadsValue = new ToolStripStatusLabel();
            lblFailsCaption = new ToolStripStatusLabel();
            lblFailsValue = new ToolStripStatusLabel();
            lblRetriesCaption = new ToolStripStatusLabel();
            lblRetriesValue = new ToolStripStatusLabel();
            lblStatusSpring = new ToolStripStatusLabel();
            toolStrip1.SuspendLayout();
            contextMenuStrip1.SuspendLayout();
            statusStrip1.SuspendLayout();
            SuspendLayout();
            // 
            // toolStrip1
            // 
            toolStrip1.Font = new Font("Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point);
            toolStrip1.GripStyle = ToolStripGripStyle.Hidden;
            toolStrip1.ImageScalingSize = new Size(20, 20);
            toolStrip1.Items.AddRange(new ToolStripItem[] { tsbCreate, tsbJoin, tsbDelete, tsbRefresh, tsbChangePassword, tsbUserEdit, tsbCleanup, tsbAbout });
            toolStrip1.Location = new Point(0, 0);
            toolStrip1.Name = "toolStrip1";
            toolStrip1.Padding = new Padding(4, 2, 4, 2);
            toolStrip1.RenderMode = ToolStripRenderMode.Professional;
            toolStrip1.Size = new Size(706, 32);
            toolStrip1.TabIndex = 0;
            // 
            // tsbCreate
            // 
            tsbCreate.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tsbCreate.Font = new Font("Segoe UI", 9.75F);
            tsbCreate.Name = "tsbCreate";
            tsbCreate.Padding = new Padding(4, 2, 4, 2);
            tsbCreate.Size = new Size(84, 25);
            tsbCreate.Text = "New Game";
            tsbCreate.Click += button_create_game_Click;
            // 
            // tsbJoin
            // 
            tsbJoin.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tsbJoin.Font = new Font("Segoe UI", 9.75F);
            tsbJoin.Name = "tsbJoin";
            tsbJoin.Padding = new Padding(4, 2, 4, 2);
            tsbJoin.Size = new Size(43, 25);
            tsbJoin.Text = "Join";
            tsbJoin.Click += button_join_Click;
            // 
            // tsbDelete
            // 
            tsbDelete.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tsbDelete.Font = new Font("Segoe UI", 9.75F);
            tsbDelete.Name = "tsbDelete";
            tsbDelete.Padding = new Padding(4, 2, 4, 2);
            tsbDelete.Size = new Size(57, 25);
            tsbDelete.Text = "Delete";
            tsbDelete.Click += button_delete_game_Click;
            // 
            // tsbRefresh
            // 
            tsbRefresh.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tsbRefresh.Font = new Font("Segoe UI", 9.75F);
            tsbRefresh.Name = "tsbRefresh";
            tsbRefresh.Padding = new Padding(4, 2, 4, 2);
            tsbRefresh.Size = new Size(64, 25);
            tsbRefresh.Text = "Refresh";
            tsbRefresh.Click += button_refresh_list_Click;
            // 
            // tsbChangePassword
            // 
            tsbChangePassword.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tsbChangePassword.Font = new Font("Segoe UI", 9.75F);
            tsbChangePassword.Name = "tsbChangePassword";
            tsbChangePassword.Padding = new Padding(4, 2, 4, 2);
            tsbChangePassword.Size = new Size(76, 25);
            tsbChangePassword.Text = "Password";
            tsbChangePassword.Click += btnChangePasswordHandler;
            // 
            // tsbUserEdit
            // 
            tsbUserEdit.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tsbUserEdit.Font = new Font("Segoe UI", 9.75F);
            tsbUserEdit.Name = "tsbUserEdit";
            tsbUserEdit.Padding = new Padding(4, 2, 4, 2);
            tsbUserEdit.Size = new Size(57, 25);
            tsbUserEdit.Text = "Profile";
            tsbUserEdit.Click += btnUserEdit_Click;
            // 
            // tsbCleanup
            // 
            tsbCleanup.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tsbCleanup.Enabled = false;
            tsbCleanup.Font = new Font("Segoe UI", 9.75F);
            tsbCleanup.Name = "tsbCleanup";
            tsbCleanup.Padding = new Padding(4, 2, 4, 2);
            tsbCleanup.Size = new Size(67, 25);
            tsbCleanup.Text = "Cleanup";
            tsbCleanup.ToolTipText = "Remove older installed versions";
            tsbCleanup.Click += btnCleanup_Click;
            // 
            // tsbAbout
            // 
            tsbAbout.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tsbAbout.Font = new Font("Segoe UI", 9.75F);
            tsbAbout.Name = "tsbAbout";
            tsbAbout.Padding = new Padding(4, 2, 4, 2);
            tsbAbout.Size = new Size(55, 25);
            tsbAbout.Text = "About";
            tsbAbout.ToolTipText = "About Hand && Foot";
            tsbAbout.Click += btnAbout_Click;
            // 
            // listView1
            // 
            listView1.AllowColumnReorder = true;
            listView1.BorderStyle = BorderStyle.FixedSingle;
            listView1.Columns.AddRange(new ColumnHeader[] { column_game, column_creator, column_players, chSeats, chStatus });
            listView1.ContextMenuStrip = contextMenuStrip1;
            listView1.Dock = DockStyle.Fill;
            listView1.Font = new Font("Segoe UI", 11.25F, FontStyle.Regular, GraphicsUnit.Point);
            listView1.FullRowSelect = true;
            listView1.GridLines = true;
            listView1.Location = new Point(0, 32);
            listView1.Name = "listView1";
            listView1.OwnerDraw = true;
            listView1.Size = new Size(706, 401);
            listView1.Sorting = SortOrder.Ascending;
            listView1.TabIndex = 10;
            listView1.UseCompatibleStateImageBehavior = false;
            listView1.View = View.Details;
            listView1.ColumnClick += listView1_ColumnClick;
            listView1.DrawColumnHeader += listView1_DrawColumnHeader;
            listView1.DrawSubItem += listView1_DrawSubItem;
            listView1.DoubleClick += listView1_DoubleClick;
            // 
            // column_game
            // 
            column_game.Text = "Game Name";
            column_game.Width = 200;
            // 
            // column_creator
            // 
            column_creator.Text = "Players";
            column_creator.Width = 210;
            // 
            // column_players
            // 
            column_players.Text = "Count";
            column_players.Width = 80;
            // 
            // chSeats
            // 
            chSeats.Text = "Seats";
            chSeats.Width = 90;
            // 
            // chStatus
            // 
            chStatus.Text = "Status";
            chStatus.Width = 110;
            // 
            // contextMenuStrip1
            // 
            contextMenuStrip1.Items.AddRange(new ToolStripItem[] { tsmCreate, tsmDelete, tsmJoin, tsmRefresh });
            contextMenuStrip1.Name = "contextMenuStrip1";
            contextMenuStrip1.Size = new Size(114, 92);
            // 
            // tsmCreate
            // 
            tsmCreate.Name = "tsmCreate";
            tsmCreate.Size = new Size(113, 22);
            tsmCreate.Text = "Create";
            // 
            // tsmDelete
            // 
            tsmDelete.Name = "tsmDelete";
            tsmDelete.Size = new Size(113, 22);
            tsmDelete.Text = "Delete";
            // 
            // tsmJoin
            // 
            tsmJoin.Name = "tsmJoin";
            tsmJoin.Size = new Size(113, 22);
            tsmJoin.Text = "Join";
            // 
            // tsmRefresh
            // 
            tsmRefresh.Name = "tsmRefresh";
            tsmRefresh.Size = new Size(113, 22);
            tsmRefresh.Text = "Refresh";
            // 
            // statusStrip1
            // 
            statusStrip1.Items.AddRange(new ToolStripItem[] { lblReadsCaption, lblReadsValue, lblFailsCaption, lblFailsValue, lblRetriesCaption, lblRetriesValue, lblStatusSpring });
            statusStrip1.Location = new Point(0, 433);
            statusStrip1.Name = "statusStrip1";
            statusStrip1.Size = new Size(706, 24);
            statusStrip1.TabIndex = 2;
            // 
            // lblReadsCaption
            // 
            lblReadsCaption.Font = new Font("Segoe UI", 8.25F, FontStyle.Bold);
            lblReadsCaption.Name = "lblReadsCaption";
            lblReadsCaption.Size = new Size(41, 19);
            lblReadsCaption.Text = "Reads:";
            // 
            // lblReadsValue
            // 
            lblReadsValue.AutoSize = false;
            lblReadsValue.Name = "lblReadsValue";
            lblReadsValue.Size = new Size(40, 19);
            lblReadsValue.Text = "0";
            lblReadsValue.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lblFailsCaption
            // 
            lblFailsCaption.Font = new Font("Segoe UI", 8.25F, FontStyle.Bold);
            lblFailsCaption.Name = "lblFailsCaption";
            lblFailsCaption.Size = new Size(33, 19);
            lblFailsCaption.Text = "Fails:";
            // 
            // lblFailsValue
            // 
            lblFailsValue.AutoSize = false;
            lblFailsValue.Name = "lblFailsValue";
            lblFailsValue.Size = new Size(40, 19);
            lblFailsValue.Text = "0";
            lblFailsValue.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lblRetriesCaption
            // 
            lblRetriesCaption.Font = new Font("Segoe UI", 8.25F, FontStyle.Bold);
            lblRetriesCaption.Name = "lblRetriesCaption";
            lblRetriesCaption.Size = new Size(45, 19);
            lblRetriesCaption.Text = "Retries:";
            // 
            // lblRetriesValue
            // 
            lblRetriesValue.AutoSize = false;
            lblRetriesValue.Name = "lblRetriesValue";
            lblRetriesValue.Size = new Size(40, 19);
            lblRetriesValue.Text = "0";
            lblRetriesValue.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lblStatusSpring
            // 
            lblStatusSpring.Name = "lblStatusSpring";
            lblStatusSpring.Size = new Size(452, 19);
            lblStatusSpring.Spring = true;
            // 
            // fLobby
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(706, 457);
            Controls.Add(listView1);
            Controls.Add(toolStrip1);
            Controls.Add(statusStrip1);
            DoubleBuffered = true;
            Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "fLobby";
            SizeGripStyle = SizeGripStyle.Show;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Lobby";
            Load += fLobby_Load;
            toolStrip1.ResumeLayout(false);
            toolStrip1.PerformLayout();
            contextMenuStrip1.ResumeLayout(false);
            statusStrip1.ResumeLayout(false);
            statusStrip1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}

namespace Hand_and_foot
{
    partial class fTableCreate
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.label_name = new System.Windows.Forms.Label();
            this.textBox_name = new System.Windows.Forms.TextBox();
            this.checkBox_red3 = new System.Windows.Forms.CheckBox();
            this.checkBox_melds = new System.Windows.Forms.CheckBox();
            this.checkBox_black3 = new System.Windows.Forms.CheckBox();
            this.checkBox_pile = new System.Windows.Forms.CheckBox();
            this.checkBox_hearts = new System.Windows.Forms.CheckBox();
            this.checkBox_enhanced = new System.Windows.Forms.CheckBox();
            this.button_create = new System.Windows.Forms.Button();
            this.button_cancel = new System.Windows.Forms.Button();
            this.label_status = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label_name
            // 
            this.label_name.Location = new System.Drawing.Point(12, 15);
            this.label_name.Size = new System.Drawing.Size(110, 20);
            this.label_name.Text = "Table name";
            // 
            // textBox_name
            // 
            this.textBox_name.Location = new System.Drawing.Point(130, 12);
            this.textBox_name.Name = "textBox_name";
            this.textBox_name.Size = new System.Drawing.Size(192, 23);
            this.textBox_name.TabIndex = 0;
            // 
            // checkBox_red3
            // 
            this.checkBox_red3.Location = new System.Drawing.Point(130, 44);
            this.checkBox_red3.Name = "checkBox_red3";
            this.checkBox_red3.Size = new System.Drawing.Size(192, 22);
            this.checkBox_red3.TabIndex = 1;
            this.checkBox_red3.Text = "Seven red 3s: 5000 points";
            // 
            // checkBox_melds
            // 
            this.checkBox_melds.Location = new System.Drawing.Point(130, 70);
            this.checkBox_melds.Name = "checkBox_melds";
            this.checkBox_melds.Size = new System.Drawing.Size(192, 22);
            this.checkBox_melds.TabIndex = 2;
            this.checkBox_melds.Text = "Minimum melds 30/60/90/120";
            // 
            // checkBox_black3
            // 
            this.checkBox_black3.Location = new System.Drawing.Point(130, 96);
            this.checkBox_black3.Name = "checkBox_black3";
            this.checkBox_black3.Size = new System.Drawing.Size(192, 22);
            this.checkBox_black3.TabIndex = 3;
            this.checkBox_black3.Text = "Black 3s: 500 points";
            // 
            // checkBox_pile
            // 
            this.checkBox_pile.Location = new System.Drawing.Point(130, 122);
            this.checkBox_pile.Name = "checkBox_pile";
            this.checkBox_pile.Size = new System.Drawing.Size(192, 22);
            this.checkBox_pile.TabIndex = 4;
            this.checkBox_pile.Text = "Discard pile pickup";
            // 
            // checkBox_hearts
            // 
            this.checkBox_hearts.Location = new System.Drawing.Point(130, 148);
            this.checkBox_hearts.Name = "checkBox_hearts";
            this.checkBox_hearts.Size = new System.Drawing.Size(192, 22);
            this.checkBox_hearts.TabIndex = 5;
            this.checkBox_hearts.Text = "True hearts (undo art)";
            // 
            // checkBox_enhanced
            // 
            this.checkBox_enhanced.Location = new System.Drawing.Point(130, 174);
            this.checkBox_enhanced.Name = "checkBox_enhanced";
            this.checkBox_enhanced.Size = new System.Drawing.Size(192, 22);
            this.checkBox_enhanced.TabIndex = 6;
            this.checkBox_enhanced.Text = "Enhanced (reconnect)";
            // 
            // button_create
            // 
            this.button_create.Location = new System.Drawing.Point(130, 200);
            this.button_create.Name = "button_create";
            this.button_create.Size = new System.Drawing.Size(93, 28);
            this.button_create.TabIndex = 7;
            this.button_create.Text = "Create";
            this.button_create.Click += new System.EventHandler(this.button_create_Click);
            // 
            // button_cancel
            // 
            this.button_cancel.Location = new System.Drawing.Point(229, 200);
            this.button_cancel.Name = "button_cancel";
            this.button_cancel.Size = new System.Drawing.Size(93, 28);
            this.button_cancel.TabIndex = 8;
            this.button_cancel.Text = "Cancel";
            this.button_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            // 
            // label_status
            // 
            this.label_status.Location = new System.Drawing.Point(12, 236);
            this.label_status.Name = "label_status";
            this.label_status.Size = new System.Drawing.Size(310, 36);
            // 
            // fTableCreate
            // 
            this.AcceptButton = this.button_create;
            this.ClientSize = new System.Drawing.Size(334, 276);
            this.Controls.Add(this.label_name);
            this.Controls.Add(this.textBox_name);
            this.Controls.Add(this.checkBox_red3);
            this.Controls.Add(this.checkBox_melds);
            this.Controls.Add(this.checkBox_black3);
            this.Controls.Add(this.checkBox_pile);
            this.Controls.Add(this.checkBox_hearts);
            this.Controls.Add(this.checkBox_enhanced);
            this.Controls.Add(this.button_create);
            this.Controls.Add(this.button_cancel);
            this.Controls.Add(this.label_status);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "fTableCreate";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Hand and Foot - New game";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label label_name;
        private System.Windows.Forms.TextBox textBox_name;
        private System.Windows.Forms.CheckBox checkBox_red3;
        private System.Windows.Forms.CheckBox checkBox_melds;
        private System.Windows.Forms.CheckBox checkBox_black3;
        private System.Windows.Forms.CheckBox checkBox_pile;
        private System.Windows.Forms.CheckBox checkBox_hearts;
        private System.Windows.Forms.CheckBox checkBox_enhanced;
        private System.Windows.Forms.Button button_create;
        private System.Windows.Forms.Button button_cancel;
        private System.Windows.Forms.Label label_status;
    }
}

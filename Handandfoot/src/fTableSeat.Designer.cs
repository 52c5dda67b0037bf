namespace Hand_and_foot
{
    partial class fTableSeat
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
            this.button_seat0 = new System.Windows.Forms.Button();
            this.button_seat1 = new System.Windows.Forms.Button();
            this.button_seat2 = new System.Windows.Forms.Button();
            this.button_seat3 = new System.Windows.Forms.Button();
            this.button_cancel = new System.Windows.Forms.Button();
            this.label_status = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // button_seat0
            // 
            this.button_seat0.Location = new System.Drawing.Point(12, 12);
            this.button_seat0.Name = "button_seat0";
            this.button_seat0.Size = new System.Drawing.Size(250, 28);
            this.button_seat0.TabIndex = 0;
            this.button_seat0.Text = "Seat 1";
            this.button_seat0.Click += new System.EventHandler(this.button_seat_Click);
            // 
            // button_seat1
            // 
            this.button_seat1.Location = new System.Drawing.Point(268, 12);
            this.button_seat1.Name = "button_seat1";
            this.button_seat1.Size = new System.Drawing.Size(250, 28);
            this.button_seat1.TabIndex = 1;
            this.button_seat1.Text = "Seat 2";
            this.button_seat1.Click += new System.EventHandler(this.button_seat_Click);
            // 
            // button_seat2
            // 
            this.button_seat2.Location = new System.Drawing.Point(12, 48);
            this.button_seat2.Name = "button_seat2";
            this.button_seat2.Size = new System.Drawing.Size(250, 28);
            this.button_seat2.TabIndex = 2;
            this.button_seat2.Text = "Seat 3";
            this.button_seat2.Click += new System.EventHandler(this.button_seat_Click);
            // 
            // button_seat3
            // 
            this.button_seat3.Location = new System.Drawing.Point(268, 48);
            this.button_seat3.Name = "button_seat3";
            this.button_seat3.Size = new System.Drawing.Size(250, 28);
            this.button_seat3.TabIndex = 3;
            this.button_seat3.Text = "Seat 4";
            this.button_seat3.Click += new System.EventHandler(this.button_seat_Click);
            // 
            // button_cancel
            // 
            this.button_cancel.Location = new System.Drawing.Point(12, 84);
            this.button_cancel.Name = "button_cancel";
            this.button_cancel.Size = new System.Drawing.Size(506, 28);
            this.button_cancel.TabIndex = 4;
            this.button_cancel.Text = "Cancel";
            this.button_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            // 
            // label_status
            // 
            this.label_status.Location = new System.Drawing.Point(12, 120);
            this.label_status.Name = "label_status";
            this.label_status.Size = new System.Drawing.Size(506, 36);
            // 
            // fTableSeat
            // 
            this.ClientSize = new System.Drawing.Size(530, 160);
            this.Controls.Add(this.button_seat0);
            this.Controls.Add(this.button_seat1);
            this.Controls.Add(this.button_seat2);
            this.Controls.Add(this.button_seat3);
            this.Controls.Add(this.button_cancel);
            this.Controls.Add(this.label_status);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "fTableSeat";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Hand and Foot - Take a seat";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button button_seat0;
        private System.Windows.Forms.Button button_seat1;
        private System.Windows.Forms.Button button_seat2;
        private System.Windows.Forms.Button button_seat3;
        private System.Windows.Forms.Button button_cancel;
        private System.Windows.Forms.Label label_status;
    }
}

namespace Hand_and_foot
{
    partial class fUserPasswordChange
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
            this.label_current = new System.Windows.Forms.Label();
            this.textBox_current = new System.Windows.Forms.TextBox();
            this.label_password = new System.Windows.Forms.Label();
            this.textBox_password = new System.Windows.Forms.TextBox();
            this.label_confirm = new System.Windows.Forms.Label();
            this.textBox_confirm = new System.Windows.Forms.TextBox();
            this.button_change = new System.Windows.Forms.Button();
            this.button_cancel = new System.Windows.Forms.Button();
            this.label_status = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label_current
            // 
            this.label_current.Location = new System.Drawing.Point(12, 15);
            this.label_current.Size = new System.Drawing.Size(110, 20);
            this.label_current.Text = "Current password";
            // 
            // textBox_current
            // 
            this.textBox_current.Location = new System.Drawing.Point(130, 12);
            this.textBox_current.Name = "textBox_current";
            this.textBox_current.Size = new System.Drawing.Size(192, 23);
            this.textBox_current.TabIndex = 0;
            this.textBox_current.UseSystemPasswordChar = true;
            // 
            // label_password
            // 
            this.label_password.Location = new System.Drawing.Point(12, 47);
            this.label_password.Size = new System.Drawing.Size(110, 20);
            this.label_password.Text = "New password";
            // 
            // textBox_password
            // 
            this.textBox_password.Location = new System.Drawing.Point(130, 44);
            this.textBox_password.Name = "textBox_password";
            this.textBox_password.Size = new System.Drawing.Size(192, 23);
            this.textBox_password.TabIndex = 1;
            this.textBox_password.UseSystemPasswordChar = true;
            // 
            // label_confirm
            // 
            this.label_confirm.Location = new System.Drawing.Point(12, 79);
            this.label_confirm.Size = new System.Drawing.Size(110, 20);
            this.label_confirm.Text = "Confirm password";
            // 
            // textBox_confirm
            // 
            this.textBox_confirm.Location = new System.Drawing.Point(130, 76);
            this.textBox_confirm.Name = "textBox_confirm";
            this.textBox_confirm.Size = new System.Drawing.Size(192, 23);
            this.textBox_confirm.TabIndex = 2;
            this.textBox_confirm.UseSystemPasswordChar = true;
            // 
            // button_change
            // 
            this.button_change.Location = new System.Drawing.Point(130, 108);
            this.button_change.Name = "button_change";
            this.button_change.Size = new System.Drawing.Size(93, 28);
            this.button_change.TabIndex = 3;
            this.button_change.Text = "Change";
            this.button_change.Click += new System.EventHandler(this.button_change_Click);
            // 
            // button_cancel
            // 
            this.button_cancel.Location = new System.Drawing.Point(229, 108);
            this.button_cancel.Name = "button_cancel";
            this.button_cancel.Size = new System.Drawing.Size(93, 28);
            this.button_cancel.TabIndex = 4;
            this.button_cancel.Text = "Cancel";
            this.button_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            // 
            // label_status
            // 
            this.label_status.Location = new System.Drawing.Point(12, 144);
            this.label_status.Name = "label_status";
            this.label_status.Size = new System.Drawing.Size(310, 36);
            // 
            // fUserPasswordChange
            // 
            this.AcceptButton = this.button_change;
            this.ClientSize = new System.Drawing.Size(334, 184);
            this.Controls.Add(this.label_current);
            this.Controls.Add(this.textBox_current);
            this.Controls.Add(this.label_password);
            this.Controls.Add(this.textBox_password);
            this.Controls.Add(this.label_confirm);
            this.Controls.Add(this.textBox_confirm);
            this.Controls.Add(this.button_change);
            this.Controls.Add(this.button_cancel);
            this.Controls.Add(this.label_status);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "fUserPasswordChange";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Hand and Foot - Change password";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label label_current;
        private System.Windows.Forms.TextBox textBox_current;
        private System.Windows.Forms.Label label_password;
        private System.Windows.Forms.TextBox textBox_password;
        private System.Windows.Forms.Label label_confirm;
        private System.Windows.Forms.TextBox textBox_confirm;
        private System.Windows.Forms.Button button_change;
        private System.Windows.Forms.Button button_cancel;
        private System.Windows.Forms.Label label_status;
    }
}

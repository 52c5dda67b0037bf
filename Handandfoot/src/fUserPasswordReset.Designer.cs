namespace Hand_and_foot
{
    partial class fUserPasswordReset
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
            this.label_email = new System.Windows.Forms.Label();
            this.textBox_email = new System.Windows.Forms.TextBox();
            this.button_send = new System.Windows.Forms.Button();
            this.button_cancel = new System.Windows.Forms.Button();
            this.label_status = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label_email
            // 
            this.label_email.Location = new System.Drawing.Point(12, 15);
            this.label_email.Size = new System.Drawing.Size(110, 20);
            this.label_email.Text = "E-mail";
            // 
            // textBox_email
            // 
            this.textBox_email.Location = new System.Drawing.Point(130, 12);
            this.textBox_email.Name = "textBox_email";
            this.textBox_email.Size = new System.Drawing.Size(239, 23);
            this.textBox_email.TabIndex = 0;
            // 
            // button_send
            // 
            this.button_send.Location = new System.Drawing.Point(130, 44);
            this.button_send.Name = "button_send";
            this.button_send.Size = new System.Drawing.Size(140, 28);
            this.button_send.TabIndex = 1;
            this.button_send.Text = "Send new password";
            this.button_send.Click += new System.EventHandler(this.button_send_Click);
            // 
            // button_cancel
            // 
            this.button_cancel.Location = new System.Drawing.Point(276, 44);
            this.button_cancel.Name = "button_cancel";
            this.button_cancel.Size = new System.Drawing.Size(93, 28);
            this.button_cancel.TabIndex = 2;
            this.button_cancel.Text = "Cancel";
            this.button_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            // 
            // label_status
            // 
            this.label_status.Location = new System.Drawing.Point(12, 80);
            this.label_status.Name = "label_status";
            this.label_status.Size = new System.Drawing.Size(357, 36);
            // 
            // fUserPasswordReset
            // 
            this.AcceptButton = this.button_send;
            this.ClientSize = new System.Drawing.Size(381, 120);
            this.Controls.Add(this.label_email);
            this.Controls.Add(this.textBox_email);
            this.Controls.Add(this.button_send);
            this.Controls.Add(this.button_cancel);
            this.Controls.Add(this.label_status);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "fUserPasswordReset";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Hand and Foot - Password reset";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label label_email;
        private System.Windows.Forms.TextBox textBox_email;
        private System.Windows.Forms.Button button_send;
        private System.Windows.Forms.Button button_cancel;
        private System.Windows.Forms.Label label_status;
    }
}

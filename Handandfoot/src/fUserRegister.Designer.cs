namespace Hand_and_foot
{
    partial class fUserRegister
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
            this.label_displayName = new System.Windows.Forms.Label();
            this.textBox_displayName = new System.Windows.Forms.TextBox();
            this.label_password = new System.Windows.Forms.Label();
            this.textBox_password = new System.Windows.Forms.TextBox();
            this.label_confirm = new System.Windows.Forms.Label();
            this.textBox_confirm = new System.Windows.Forms.TextBox();
            this.button_register = new System.Windows.Forms.Button();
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
            this.textBox_email.Size = new System.Drawing.Size(192, 23);
            this.textBox_email.TabIndex = 0;
            // 
            // label_displayName
            // 
            this.label_displayName.Location = new System.Drawing.Point(12, 47);
            this.label_displayName.Size = new System.Drawing.Size(110, 20);
            this.label_displayName.Text = "Display name";
            // 
            // textBox_displayName
            // 
            this.textBox_displayName.Location = new System.Drawing.Point(130, 44);
            this.textBox_displayName.Name = "textBox_displayName";
            this.textBox_displayName.Size = new System.Drawing.Size(192, 23);
            this.textBox_displayName.TabIndex = 1;
            // 
            // label_password
            // 
            this.label_password.Location = new System.Drawing.Point(12, 79);
            this.label_password.Size = new System.Drawing.Size(110, 20);
            this.label_password.Text = "Password";
            // 
            // textBox_password
            // 
            this.textBox_password.Location = new System.Drawing.Point(130, 76);
            this.textBox_password.Name = "textBox_password";
            this.textBox_password.Size = new System.Drawing.Size(192, 23);
            this.textBox_password.TabIndex = 2;
            this.textBox_password.UseSystemPasswordChar = true;
            // 
            // label_confirm
            // 
            this.label_confirm.Location = new System.Drawing.Point(12, 111);
            this.label_confirm.Size = new System.Drawing.Size(110, 20);
            this.label_confirm.Text = "Confirm password";
            // 
            // textBox_confirm
            // 
            this.textBox_confirm.Location = new System.Drawing.Point(130, 108);
            this.textBox_confirm.Name = "textBox_confirm";
            this.textBox_confirm.Size = new System.Drawing.Size(192, 23);
            this.textBox_confirm.TabIndex = 3;
            this.textBox_confirm.UseSystemPasswordChar = true;
            // 
            // button_register
            // 
            this.button_register.Location = new System.Drawing.Point(130, 140);
            this.button_register.Name = "button_register";
            this.button_register.Size = new System.Drawing.Size(93, 28);
            this.button_register.TabIndex = 4;
            this.button_register.Text = "Register";
            this.button_register.Click += new System.EventHandler(this.button_register_Click);
            // 
            // button_cancel
            // 
            this.button_cancel.Location = new System.Drawing.Point(229, 140);
            this.button_cancel.Name = "button_cancel";
            this.button_cancel.Size = new System.Drawing.Size(93, 28);
            this.button_cancel.TabIndex = 5;
            this.button_cancel.Text = "Cancel";
            this.button_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            // 
            // label_status
            // 
            this.label_status.Location = new System.Drawing.Point(12, 176);
            this.label_status.Name = "label_status";
            this.label_status.Size = new System.Drawing.Size(310, 36);
            // 
            // fUserRegister
            // 
            this.AcceptButton = this.button_register;
            this.ClientSize = new System.Drawing.Size(334, 216);
            this.Controls.Add(this.label_email);
            this.Controls.Add(this.textBox_email);
            this.Controls.Add(this.label_displayName);
            this.Controls.Add(this.textBox_displayName);
            this.Controls.Add(this.label_password);
            this.Controls.Add(this.textBox_password);
            this.Controls.Add(this.label_confirm);
            this.Controls.Add(this.textBox_confirm);
            this.Controls.Add(this.button_register);
            this.Controls.Add(this.button_cancel);
            this.Controls.Add(this.label_status);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "fUserRegister";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Hand and Foot - Register";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label label_email;
        private System.Windows.Forms.TextBox textBox_email;
        private System.Windows.Forms.Label label_displayName;
        private System.Windows.Forms.TextBox textBox_displayName;
        private System.Windows.Forms.Label label_password;
        private System.Windows.Forms.TextBox textBox_password;
        private System.Windows.Forms.Label label_confirm;
        private System.Windows.Forms.TextBox textBox_confirm;
        private System.Windows.Forms.Button button_register;
        private System.Windows.Forms.Button button_cancel;
        private System.Windows.Forms.Label label_status;
    }
}

namespace Hand_and_foot
{
    partial class fUserLogin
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
            this.label_password = new System.Windows.Forms.Label();
            this.textBox_password = new System.Windows.Forms.TextBox();
            this.checkBox_remember = new System.Windows.Forms.CheckBox();
            this.button_login = new System.Windows.Forms.Button();
            this.button_register = new System.Windows.Forms.Button();
            this.button_reset = new System.Windows.Forms.Button();
            this.label_status = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label_email
            // 
            this.label_email.Location = new System.Drawing.Point(12, 15);
            this.label_email.Size = new System.Drawing.Size(80, 20);
            this.label_email.Text = "E-mail";
            // 
            // textBox_email
            // 
            this.textBox_email.Location = new System.Drawing.Point(100, 12);
            this.textBox_email.Name = "textBox_email";
            this.textBox_email.Size = new System.Drawing.Size(220, 23);
            this.textBox_email.TabIndex = 0;
            // 
            // label_password
            // 
            this.label_password.Location = new System.Drawing.Point(12, 47);
            this.label_password.Size = new System.Drawing.Size(80, 20);
            this.label_password.Text = "Password";
            // 
            // textBox_password
            // 
            this.textBox_password.Location = new System.Drawing.Point(100, 44);
            this.textBox_password.Name = "textBox_password";
            this.textBox_password.Size = new System.Drawing.Size(220, 23);
            this.textBox_password.TabIndex = 1;
            this.textBox_password.UseSystemPasswordChar = true;
            // 
            // checkBox_remember
            // 
            this.checkBox_remember.Location = new System.Drawing.Point(100, 74);
            this.checkBox_remember.Name = "checkBox_remember";
            this.checkBox_remember.Size = new System.Drawing.Size(220, 22);
            this.checkBox_remember.TabIndex = 2;
            this.checkBox_remember.Text = "Remember me";
            // 
            // button_login
            // 
            this.button_login.Location = new System.Drawing.Point(100, 102);
            this.button_login.Name = "button_login";
            this.button_login.Size = new System.Drawing.Size(220, 28);
            this.button_login.TabIndex = 3;
            this.button_login.Text = "Login";
            this.button_login.Click += new System.EventHandler(this.button_login_Click);
            // 
            // button_register
            // 
            this.button_register.Location = new System.Drawing.Point(100, 136);
            this.button_register.Name = "button_register";
            this.button_register.Size = new System.Drawing.Size(107, 26);
            this.button_register.TabIndex = 4;
            this.button_register.Text = "Register...";
            this.button_register.Click += new System.EventHandler(this.button_register_Click);
            // 
            // button_reset
            // 
            this.button_reset.Location = new System.Drawing.Point(213, 136);
            this.button_reset.Name = "button_reset";
            this.button_reset.Size = new System.Drawing.Size(107, 26);
            this.button_reset.TabIndex = 5;
            this.button_reset.Text = "Forgot password";
            this.button_reset.Click += new System.EventHandler(this.button_reset_Click);
            // 
            // label_status
            // 
            this.label_status.Location = new System.Drawing.Point(12, 170);
            this.label_status.Name = "label_status";
            this.label_status.Size = new System.Drawing.Size(308, 36);
            // 
            // fUserLogin
            // 
            this.AcceptButton = this.button_login;
            this.ClientSize = new System.Drawing.Size(334, 212);
            this.Controls.Add(this.label_email);
            this.Controls.Add(this.textBox_email);
            this.Controls.Add(this.label_password);
            this.Controls.Add(this.textBox_password);
            this.Controls.Add(this.checkBox_remember);
            this.Controls.Add(this.button_login);
            this.Controls.Add(this.button_register);
            this.Controls.Add(this.button_reset);
            this.Controls.Add(this.label_status);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "fUserLogin";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Hand and Foot - Login";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label label_email;
        private System.Windows.Forms.TextBox textBox_email;
        private System.Windows.Forms.Label label_password;
        private System.Windows.Forms.TextBox textBox_password;
        private System.Windows.Forms.CheckBox checkBox_remember;
        private System.Windows.Forms.Button button_login;
        private System.Windows.Forms.Button button_register;
        private System.Windows.Forms.Button button_reset;
        private System.Windows.Forms.Label label_status;
    }
}

namespace Hand_and_foot
{
    partial class fUserEdit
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
            this.button_save = new System.Windows.Forms.Button();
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
            // button_save
            // 
            this.button_save.Location = new System.Drawing.Point(130, 76);
            this.button_save.Name = "button_save";
            this.button_save.Size = new System.Drawing.Size(93, 28);
            this.button_save.TabIndex = 2;
            this.button_save.Text = "Save";
            this.button_save.Click += new System.EventHandler(this.button_save_Click);
            // 
            // button_cancel
            // 
            this.button_cancel.Location = new System.Drawing.Point(229, 76);
            this.button_cancel.Name = "button_cancel";
            this.button_cancel.Size = new System.Drawing.Size(93, 28);
            this.button_cancel.TabIndex = 3;
            this.button_cancel.Text = "Cancel";
            this.button_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            // 
            // label_status
            // 
            this.label_status.Location = new System.Drawing.Point(12, 112);
            this.label_status.Name = "label_status";
            this.label_status.Size = new System.Drawing.Size(310, 36);
            // 
            // fUserEdit
            // 
            this.AcceptButton = this.button_save;
            this.ClientSize = new System.Drawing.Size(334, 152);
            this.Controls.Add(this.label_email);
            this.Controls.Add(this.textBox_email);
            this.Controls.Add(this.label_displayName);
            this.Controls.Add(this.textBox_displayName);
            this.Controls.Add(this.button_save);
            this.Controls.Add(this.button_cancel);
            this.Controls.Add(this.label_status);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "fUserEdit";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Hand and Foot - Profile";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label label_email;
        private System.Windows.Forms.TextBox textBox_email;
        private System.Windows.Forms.Label label_displayName;
        private System.Windows.Forms.TextBox textBox_displayName;
        private System.Windows.Forms.Button button_save;
        private System.Windows.Forms.Button button_cancel;
        private System.Windows.Forms.Label label_status;
    }
}

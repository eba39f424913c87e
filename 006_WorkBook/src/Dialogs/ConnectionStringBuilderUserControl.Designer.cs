namespace WorkBook.Dialogs {
    partial class ConnectionStringBuilderUserControl {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.password_TextBox = new System.Windows.Forms.TextBox();
            this.username_TextBox = new System.Windows.Forms.TextBox();
            this.database_TextBox = new System.Windows.Forms.TextBox();
            this.server_TextBox = new System.Windows.Forms.TextBox();
            this.encrypted_CheckBox = new System.Windows.Forms.CheckBox();
            this.trusted_CheckBox = new System.Windows.Forms.CheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.password_TextBox);
            this.groupBox1.Controls.Add(this.username_TextBox);
            this.groupBox1.Controls.Add(this.database_TextBox);
            this.groupBox1.Controls.Add(this.server_TextBox);
            this.groupBox1.Controls.Add(this.encrypted_CheckBox);
            this.groupBox1.Controls.Add(this.trusted_CheckBox);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Location = new System.Drawing.Point(3, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(350, 120);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Database Connection";
            // 
            // password_TextBox
            // 
            this.password_TextBox.Location = new System.Drawing.Point(238, 94);
            this.password_TextBox.Name = "password_TextBox";
            this.password_TextBox.Size = new System.Drawing.Size(100, 20);
            this.password_TextBox.TabIndex = 5;
            // 
            // username_TextBox
            // 
            this.username_TextBox.Location = new System.Drawing.Point(70, 94);
            this.username_TextBox.Name = "username_TextBox";
            this.username_TextBox.Size = new System.Drawing.Size(100, 20);
            this.username_TextBox.TabIndex = 4;
            // 
            // database_TextBox
            // 
            this.database_TextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.database_TextBox.Location = new System.Drawing.Point(77, 45);
            this.database_TextBox.Name = "database_TextBox";
            this.database_TextBox.Size = new System.Drawing.Size(263, 20);
            this.database_TextBox.TabIndex = 2;
            // 
            // server_TextBox
            // 
            this.server_TextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.server_TextBox.Location = new System.Drawing.Point(77, 19);
            this.server_TextBox.Name = "server_TextBox";
            this.server_TextBox.Size = new System.Drawing.Size(263, 20);
            this.server_TextBox.TabIndex = 1;
            // 
            // encrypted_CheckBox
            // 
            this.encrypted_CheckBox.AutoSize = true;
            this.encrypted_CheckBox.Location = new System.Drawing.Point(179, 71);
            this.encrypted_CheckBox.Name = "encrypted_CheckBox";
            this.encrypted_CheckBox.Size = new System.Drawing.Size(74, 17);
            this.encrypted_CheckBox.TabIndex = 5;
            this.encrypted_CheckBox.Text = "Encrypted";
            this.encrypted_CheckBox.UseVisualStyleBackColor = true;
            // 
            // trusted_CheckBox
            // 
            this.trusted_CheckBox.AutoSize = true;
            this.trusted_CheckBox.Location = new System.Drawing.Point(9, 71);
            this.trusted_CheckBox.Name = "trusted_CheckBox";
            this.trusted_CheckBox.Size = new System.Drawing.Size(119, 17);
            this.trusted_CheckBox.TabIndex = 3;
            this.trusted_CheckBox.Text = "Trusted Connection";
            this.trusted_CheckBox.UseVisualStyleBackColor = true;
            this.trusted_CheckBox.CheckedChanged += new System.EventHandler(this.trusted_CheckBox_CheckedChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(176, 97);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(56, 13);
            this.label4.TabIndex = 3;
            this.label4.Text = "Password:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 97);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(58, 13);
            this.label3.TabIndex = 2;
            this.label3.Text = "Username:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 48);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(56, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "Database:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 22);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(41, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Server:";
            // 
            // ConnectionStringBuilderUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.MinimumSize = new System.Drawing.Size(355, 130);
            this.Name = "ConnectionStringBuilderUserControl";
            this.Size = new System.Drawing.Size(355, 130);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox password_TextBox;
        private System.Windows.Forms.TextBox username_TextBox;
        private System.Windows.Forms.TextBox database_TextBox;
        private System.Windows.Forms.TextBox server_TextBox;
        private System.Windows.Forms.CheckBox encrypted_CheckBox;
        private System.Windows.Forms.CheckBox trusted_CheckBox;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
    }
}

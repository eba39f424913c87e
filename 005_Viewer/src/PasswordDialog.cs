using System;
using System.Windows.Forms;
using System.Drawing;

internal class PasswordDialog : System.Windows.Forms.Form
{
    internal System.Windows.Forms.TextBox passwordTextBox;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Button button1;
    private System.Windows.Forms.Button button2;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.PictureBox pictureBox1;
    private System.ComponentModel.Container components = null;

    internal PasswordDialog()
    {
        bool __InitializeComponentStatus = false;
        try
        {
            this.InitializeComponent();
            __InitializeComponentStatus = true; ////flag true indicating if initialize component succeded
        }
        finally
        {
            if (!__InitializeComponentStatus)
            {
                base.Dispose(true);
            } ////if
        } ////finally
    } ////PasswordDialog constructor

    private void DisposeComponents()
    {
        if ((components != null))
        {
            components.Dispose();
        } ////if
    } ////DisposeComponents

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        this.label1 = new System.Windows.Forms.Label();
        this.passwordTextBox = new System.Windows.Forms.TextBox();
        this.button1 = new System.Windows.Forms.Button();
        this.button2 = new System.Windows.Forms.Button();
        this.label2 = new System.Windows.Forms.Label();
        this.pictureBox1 = new System.Windows.Forms.PictureBox();
        ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
        this.SuspendLayout();
        // 
        // label1
        // 
        this.label1.AutoSize = true;
        this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.label1.Location = new System.Drawing.Point(146, 52);
        this.label1.Name = "label1";
        this.label1.Size = new System.Drawing.Size(96, 15);
        this.label1.TabIndex = 0;
        this.label1.Text = "Enter Password:";
        // 
        // passwordTextBox
        // 
        this.passwordTextBox.Location = new System.Drawing.Point(272, 51);
        this.passwordTextBox.Name = "textBox1";
        this.passwordTextBox.Size = new System.Drawing.Size(190, 20);
        this.passwordTextBox.TabIndex = 1;
        this.passwordTextBox.UseSystemPasswordChar = true;
        // 
        // button1
        // 
        this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
        this.button1.Location = new System.Drawing.Point(328, 87);
        this.button1.Name = "button1";
        this.button1.Size = new System.Drawing.Size(80, 25);
        this.button1.TabIndex = 2;
        this.button1.Text = "OK";
        this.button1.NotifyDefault(true);
        this.button1.UseVisualStyleBackColor = true;
        // 
        // button2
        // 
        this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.button2.Location = new System.Drawing.Point(423, 87);
        this.button2.Name = "button2";
        this.button2.Size = new System.Drawing.Size(80, 25);
        this.button2.TabIndex = 3;
        this.button2.Text = "Cancel";
        this.button2.UseVisualStyleBackColor = true;
        // 
        // label2
        // 
        this.label2.AutoSize = true;
        this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.label2.Location = new System.Drawing.Point(68, 13);
        this.label2.Name = "label2";
        this.label2.Size = new System.Drawing.Size(394, 15);
        this.label2.TabIndex = 4;
        this.label2.Text = "This Document is protected . Please enter a Document Open Password";
        // 
        // pictureBox1
        // 
        this.pictureBox1.Image = System.Drawing.SystemIcons.Exclamation.ToBitmap();
        this.pictureBox1.Location = new System.Drawing.Point(21, 25);
        this.pictureBox1.Name = "pictureBox1";
        this.pictureBox1.Size = new System.Drawing.Size(32, 32);
        this.pictureBox1.TabIndex = 5;
        this.pictureBox1.TabStop = false;
        // 
        // PasswordDialog
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(524, 132);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.Controls.Add(this.pictureBox1);
        this.Controls.Add(this.label2);
        this.Controls.Add(this.button2);
        this.Controls.Add(this.button1);
        this.Controls.Add(this.passwordTextBox);
        this.Controls.Add(this.label1);
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "PasswordDialog";
        this.ShowIcon = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = "Password";
        this.AcceptButton = this.button1;
        this.CancelButton = this.button2;
        ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();
    } ////initializeComponent

    protected override void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            try
            {
                DisposeComponents();
            }
            finally
            {
                base.Dispose(true);
            } ////finally
        }
        else
        {
            base.Dispose(false);
        } ////if
    } ////dispose
} ////class

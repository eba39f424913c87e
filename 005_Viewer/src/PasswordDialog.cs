/*
 * A fixed-size dialog form that asks for a document open password in a masked text box. The OK and
 * Cancel buttons carry matching DialogResult values, and AcceptButton and CancelButton map the
 * Enter and Escape keys to them.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

internal class PasswordDialog : System.Windows.Forms.Form
{
    /// <summary>
    /// This control is internal, unlike the others, so code elsewhere in the assembly can read the
    /// typed password. UseSystemPasswordChar masks the text on screen.
    /// </summary>
    internal System.Windows.Forms.TextBox passwordTextBox;
    private System.Windows.Forms.Label passwordLabel;
    private System.Windows.Forms.Button okButton;
    private System.Windows.Forms.Button cancelButton;
    private System.Windows.Forms.Label messageLabel;
    private System.Windows.Forms.PictureBox iconPictureBox;
    private System.ComponentModel.Container components = null;

    internal PasswordDialog()
    {
        // The flag stays false if InitializeComponent throws, so the finally block disposes the
        // partly built form before the exception leaves the constructor.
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
        this.passwordLabel = new System.Windows.Forms.Label();
        this.passwordTextBox = new System.Windows.Forms.TextBox();
        this.okButton = new System.Windows.Forms.Button();
        this.cancelButton = new System.Windows.Forms.Button();
        this.messageLabel = new System.Windows.Forms.Label();
        this.iconPictureBox = new System.Windows.Forms.PictureBox();
        ((System.ComponentModel.ISupportInitialize)(this.iconPictureBox)).BeginInit();
        this.SuspendLayout();
        // 
        // passwordLabel
        // 
        this.passwordLabel.AutoSize = true;
        this.passwordLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.passwordLabel.Location = new System.Drawing.Point(146, 52);
        this.passwordLabel.Name = "label1";
        this.passwordLabel.Size = new System.Drawing.Size(96, 15);
        this.passwordLabel.TabIndex = 0;
        this.passwordLabel.Text = "Enter Password:";
        // 
        // passwordTextBox
        // 
        this.passwordTextBox.Location = new System.Drawing.Point(272, 51);
        this.passwordTextBox.Name = "textBox1";
        this.passwordTextBox.Size = new System.Drawing.Size(190, 20);
        this.passwordTextBox.TabIndex = 1;
        this.passwordTextBox.UseSystemPasswordChar = true;
        // 
        // okButton
        // 
        this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
        this.okButton.Location = new System.Drawing.Point(328, 87);
        this.okButton.Name = "button1";
        this.okButton.Size = new System.Drawing.Size(80, 25);
        this.okButton.TabIndex = 2;
        this.okButton.Text = "OK";
        this.okButton.NotifyDefault(true);
        this.okButton.UseVisualStyleBackColor = true;
        // 
        // cancelButton
        // 
        this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.cancelButton.Location = new System.Drawing.Point(423, 87);
        this.cancelButton.Name = "button2";
        this.cancelButton.Size = new System.Drawing.Size(80, 25);
        this.cancelButton.TabIndex = 3;
        this.cancelButton.Text = "Cancel";
        this.cancelButton.UseVisualStyleBackColor = true;
        // 
        // messageLabel
        // 
        this.messageLabel.AutoSize = true;
        this.messageLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.messageLabel.Location = new System.Drawing.Point(68, 13);
        this.messageLabel.Name = "label2";
        this.messageLabel.Size = new System.Drawing.Size(394, 15);
        this.messageLabel.TabIndex = 4;
        this.messageLabel.Text = "This Document is protected . Please enter a Document Open Password";
        // 
        // iconPictureBox
        // 
        this.iconPictureBox.Image = System.Drawing.SystemIcons.Exclamation.ToBitmap();
        this.iconPictureBox.Location = new System.Drawing.Point(21, 25);
        this.iconPictureBox.Name = "pictureBox1";
        this.iconPictureBox.Size = new System.Drawing.Size(32, 32);
        this.iconPictureBox.TabIndex = 5;
        this.iconPictureBox.TabStop = false;
        // 
        // PasswordDialog
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(524, 132);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.Controls.Add(this.iconPictureBox);
        this.Controls.Add(this.messageLabel);
        this.Controls.Add(this.cancelButton);
        this.Controls.Add(this.okButton);
        this.Controls.Add(this.passwordTextBox);
        this.Controls.Add(this.passwordLabel);
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "PasswordDialog";
        this.ShowIcon = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = "Password";
        this.AcceptButton = this.okButton;
        this.CancelButton = this.cancelButton;
        ((System.ComponentModel.ISupportInitialize)(this.iconPictureBox)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();
    } ////initializeComponent

    protected override void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
    {
        // Components are disposed before base.Dispose, and base.Dispose runs in finally even if
        // that step throws. A finalizer call, where disposing is false, skips managed cleanup.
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

using System;
using System.Runtime.CompilerServices;
using System.Drawing;
using System.ComponentModel;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;


internal class AboutBox : System.Windows.Forms.Form
{

	/// <summary>
	/// If InitializeComponent throws, the finally block disposes the partly built form while the
	/// exception still propagates to the caller.
	/// </summary>
	internal AboutBox(ceTe.BelleTor.Viewer.PdfViewer viewer)
	{
		bool initialized = false;
		try
		{
			this.viewer = viewer;
			this.InitializeComponent();
			initialized = true;
		}
		finally
		{
			if (!initialized)
			{
				base.Dispose(true);
			}
		}
	}

	/// <summary>
	/// Detaches the Click and Load handlers attached in InitializeComponent, then disposes the
	/// component container if one exists.
	/// </summary>
	private void CleanUp()
	{
		if (this.buttonOK != null)
		{
			this.buttonOK.Click -= new System.EventHandler(this.buttonOK_Click);
		}
		Load -= new System.EventHandler(this.AboutBox_Load);
		System.ComponentModel.Container container = this.components;
		if (container != null)
		{
			container.Dispose();
		}
	}

	private void InitializeComponent()
	{
		pictureBoxLogo = new System.Windows.Forms.PictureBox();
		labelProductName = new System.Windows.Forms.Label();
		this.labelVersion = new System.Windows.Forms.Label();
		this.labelPoweredBy = new System.Windows.Forms.Label();
		this.labelCopyright = new System.Windows.Forms.Label();
		this.buttonOK = new System.Windows.Forms.Button();
		((System.ComponentModel.ISupportInitialize)pictureBoxLogo).BeginInit();
		this.SuspendLayout();
		pictureBoxLogo.Location = new System.Drawing.Point(15, 35);
		pictureBoxLogo.Name = "pictureBox1";
		pictureBoxLogo.Size = new System.Drawing.Size(70, 67);
		pictureBoxLogo.TabIndex = 0;
		pictureBoxLogo.TabStop = false;
		pictureBoxLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
		pictureBoxLogo.BackColor = System.Drawing.Color.White;
		pictureBoxLogo.BorderStyle = System.Windows.Forms.BorderStyle.None;
		labelProductName.AutoSize = true;
		labelProductName.Location = new System.Drawing.Point(98, 17);
		labelProductName.Name = "labelProductName";
		labelProductName.Size = new System.Drawing.Size(35, 13);
		labelProductName.Font = new System.Drawing.Font("Times New Roman", 12f, System.Drawing.FontStyle.Bold);
		labelProductName.TabIndex = 1;
		labelProductName.Text = "";
		this.labelVersion.AutoSize = true;
		this.labelVersion.Location = new System.Drawing.Point(100, 35);
		this.labelVersion.Name = "labelVersion";
		this.labelVersion.Size = new System.Drawing.Size(35, 13);
		this.labelVersion.Font = new System.Drawing.Font("", 10f, System.Drawing.FontStyle.Regular);
		this.labelVersion.TabIndex = 1;
		this.labelVersion.Text = "";
		this.labelPoweredBy.AutoSize = true;
		this.labelPoweredBy.Location = new System.Drawing.Point(100, 67);
		this.labelPoweredBy.Name = "labelPowerdbyFoxit";
		this.labelPoweredBy.Size = new System.Drawing.Size(35, 13);
		this.labelPoweredBy.Font = new System.Drawing.Font("", 7f);
		this.labelPoweredBy.TabIndex = 1;
		this.labelPoweredBy.Text = "";
		this.labelCopyright.AutoSize = true;
		this.labelCopyright.Location = new System.Drawing.Point(100, 81);
		this.labelCopyright.Name = "labelCopyright";
		this.labelCopyright.Size = new System.Drawing.Size(35, 13);
		this.labelCopyright.Font = new System.Drawing.Font("", 7f);
		this.labelCopyright.TabIndex = 2;
		this.labelCopyright.Text = "";
		this.buttonOK.Location = new System.Drawing.Point(261, 117);
		this.buttonOK.Name = "buttonOK";
		this.buttonOK.Size = new System.Drawing.Size(52, 20);
		this.buttonOK.TabIndex = 4;
		this.buttonOK.Text = "OK";
		this.buttonOK.UseVisualStyleBackColor = true;
		this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
		this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		ClientSize = new System.Drawing.Size(326, 143);
		this.Controls.Add(this.buttonOK);
		this.Controls.Add(labelProductName);
		this.Controls.Add(this.labelCopyright);
		this.Controls.Add(this.labelPoweredBy);
		this.Controls.Add(this.labelVersion);
		this.Controls.Add(pictureBoxLogo);
		FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
		ShowInTaskbar = false;
		MaximizeBox = false;
		this.Name = "AboutBox";
		this.Text = "";
		Load += new System.EventHandler(this.AboutBox_Load);
		((System.ComponentModel.ISupportInitialize)pictureBoxLogo).EndInit();
		this.ResumeLayout(false);
		this.PerformLayout();
		this.resourceManager = new System.Resources.ResourceManager("ceTe.BelleTor.Viewer.ViewerForNET", System.Reflection.Assembly.GetExecutingAssembly());
	}

	private void AboutBox_Load(object sender, System.EventArgs e)
	{
		this.Text = "";
		this.labelVersion.Text = "";
		this.labelPoweredBy.Text = "";
		this.labelCopyright.Text = "";
		string[] parts;
		System.Reflection.AssemblyProductAttribute productAttribute;
		System.Drawing.Image logo;
		System.Resources.ResourceManager resources;
		char[] separators;
		System.Reflection.AssemblyCopyrightAttribute copyrightAttribute;
		System.Reflection.AssemblyInformationalVersionAttribute versionAttribute;
		System.Reflection.AssemblyCopyrightAttribute copyrightTemplate;
		System.Reflection.AssemblyInformationalVersionAttribute versionTemplate;
		System.Reflection.AssemblyProductAttribute productTemplate = new System.Reflection.AssemblyProductAttribute("");
		productAttribute = (System.Reflection.AssemblyProductAttribute)System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(productTemplate.GetType(), false)[0];
		if (productAttribute.Product != null)
		{
			this.Text = string.Concat("About ", productAttribute.Product.ToString());
			labelProductName.Text = productAttribute.Product.ToString();
		}
		versionTemplate = new System.Reflection.AssemblyInformationalVersionAttribute("");
		versionAttribute = (System.Reflection.AssemblyInformationalVersionAttribute)System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(versionTemplate.GetType(), false)[0];
		if (versionAttribute.InformationalVersion != null)
		{
			this.labelVersion.Text = string.Concat("Version ", versionAttribute.InformationalVersion.ToString());
		}
		this.labelPoweredBy.Text = "Powered by Foxit PDF viewing technologies.";
		copyrightTemplate = new System.Reflection.AssemblyCopyrightAttribute("");
		copyrightAttribute = (System.Reflection.AssemblyCopyrightAttribute)System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(copyrightTemplate.GetType(), false)[0];
		if (copyrightAttribute.Copyright != null)
		{
			separators = new char[1];
			separators[0] = ',';
			parts = copyrightAttribute.Copyright.Split(separators);
			if (parts.Length > 1)
			{
				this.labelCopyright.Text = "Copyright " + parts[0] + ".\nCopyright ©" + parts[1] + ".";
			}
			else
			{
				if (parts.Length == 1)
				{
					this.labelCopyright.Text = parts[0];
				}
			}
		}
		// The logo is set only when the resource manager exists and the resource lookup returns an
		// image.
		resources = this.resourceManager;
		if (resources != null)
		{
			logo = (System.Drawing.Image)resources.GetObject("BelleTorLogo");
			if (logo != null)
			{
				pictureBoxLogo.Image = logo;
			}
		}
	}

	/// <summary>
	/// Exceptions from Close are reported through the viewer instead of escaping the click handler,
	/// and are dropped when no viewer was given.
	/// </summary>
	private void buttonOK_Click(object sender, System.EventArgs e)
	{
		ceTe.BelleTor.Viewer.PdfViewer owner;
		try
		{
			Close();
		}
		catch (System.Exception ex)
		{
			owner = this.viewer;
			if (owner != null)
			{
				owner.RaiseExceptionOccurred(ex);
			}
		}
	}

	/// <summary>
	/// CleanUp runs only on explicit disposal; the finally block makes sure the base form is
	/// disposed even if CleanUp throws.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			try
			{
				this.CleanUp();
			}
			finally
			{
				base.Dispose(true);
			}
		}
		else
		{
			base.Dispose(false);
		}
	}
	private System.Windows.Forms.PictureBox pictureBoxLogo;

	private System.Windows.Forms.Label labelProductName;

	private System.Windows.Forms.Label labelVersion;

	private System.Windows.Forms.Label labelPoweredBy;

	private System.Windows.Forms.Label labelCopyright;

	private System.Windows.Forms.Button buttonOK;

	private System.ComponentModel.Container components;

	private System.Resources.ResourceManager resourceManager;

	private ceTe.BelleTor.Viewer.PdfViewer viewer;
}

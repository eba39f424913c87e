using System;
using System.Runtime.CompilerServices;
using System.Drawing;
using System.ComponentModel;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;


internal class AboutBox : System.Windows.Forms.Form
{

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
		System.Drawing.Size clientSize;
		System.Drawing.SizeF autoScaleDimensions;
		System.Drawing.Size buttonSize;
		System.Drawing.Point buttonLocation;
		System.Drawing.Size copyrightSize;
		System.Drawing.Point copyrightLocation;
		System.Drawing.Size poweredBySize;
		System.Drawing.Point poweredByLocation;
		System.Drawing.Size versionSize;
		System.Drawing.Point versionLocation;
		System.Drawing.Size productNameSize;
		System.Drawing.Point productNameLocation;
		System.Drawing.Color logoBackColor;
		System.Drawing.Size logoSize;
		System.Drawing.Point logoLocation = new System.Drawing.Point(15, 35);
		pictureBoxLogo.Location = logoLocation;
		pictureBoxLogo.Name = "pictureBox1";
		logoSize = new System.Drawing.Size(70, 67);
		pictureBoxLogo.Size = logoSize;
		pictureBoxLogo.TabIndex = 0;
		pictureBoxLogo.TabStop = false;
		pictureBoxLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
		logoBackColor = System.Drawing.Color.White;
		pictureBoxLogo.BackColor = logoBackColor;
		pictureBoxLogo.BorderStyle = System.Windows.Forms.BorderStyle.None;
		labelProductName.AutoSize = true;
		productNameLocation = new System.Drawing.Point(98, 17);
		labelProductName.Location = productNameLocation;
		labelProductName.Name = "labelProductName";
		productNameSize = new System.Drawing.Size(35, 13);
		labelProductName.Size = productNameSize;
		labelProductName.Font = new System.Drawing.Font("Times New Roman", 12f, System.Drawing.FontStyle.Bold);
		labelProductName.TabIndex = 1;
		labelProductName.Text = "";
		this.labelVersion.AutoSize = true;
		versionLocation = new System.Drawing.Point(100, 35);
		this.labelVersion.Location = versionLocation;
		this.labelVersion.Name = "labelVersion";
		versionSize = new System.Drawing.Size(35, 13);
		this.labelVersion.Size = versionSize;
		this.labelVersion.Font = new System.Drawing.Font("", 10f, System.Drawing.FontStyle.Regular);
		this.labelVersion.TabIndex = 1;
		this.labelVersion.Text = "";
		this.labelPoweredBy.AutoSize = true;
		poweredByLocation = new System.Drawing.Point(100, 67);
		this.labelPoweredBy.Location = poweredByLocation;
		this.labelPoweredBy.Name = "labelPowerdbyFoxit";
		poweredBySize = new System.Drawing.Size(35, 13);
		this.labelPoweredBy.Size = poweredBySize;
		this.labelPoweredBy.Font = new System.Drawing.Font("", 7f);
		this.labelPoweredBy.TabIndex = 1;
		this.labelPoweredBy.Text = "";
		this.labelCopyright.AutoSize = true;
		copyrightLocation = new System.Drawing.Point(100, 81);
		this.labelCopyright.Location = copyrightLocation;
		this.labelCopyright.Name = "labelCopyright";
		copyrightSize = new System.Drawing.Size(35, 13);
		this.labelCopyright.Size = copyrightSize;
		this.labelCopyright.Font = new System.Drawing.Font("", 7f);
		this.labelCopyright.TabIndex = 2;
		this.labelCopyright.Text = "";
		buttonLocation = new System.Drawing.Point(261, 117);
		this.buttonOK.Location = buttonLocation;
		this.buttonOK.Name = "buttonOK";
		buttonSize = new System.Drawing.Size(52, 20);
		this.buttonOK.Size = buttonSize;
		this.buttonOK.TabIndex = 4;
		this.buttonOK.Text = "OK";
		this.buttonOK.UseVisualStyleBackColor = true;
		this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
		autoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		this.AutoScaleDimensions = autoScaleDimensions;
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		clientSize = new System.Drawing.Size(326, 143);
		ClientSize = clientSize;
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
		int partCount;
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
			partCount = parts.Length;
			if (partCount > 1)
			{
				this.labelCopyright.Text = string.Concat(string.Concat(string.Concat(string.Concat("Copyright ", parts[0]), ".\nCopyright ©"), parts[1]), ".");
			}
			else
			{
				if (partCount == 1)
				{
					this.labelCopyright.Text = parts[0];
				}
			}
		}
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
				owner.HandleException(ex);
			}
		}
	}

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

/*
 * Holds the form half of the print dialog: the control fields, the layout code that subscribes the
 * handlers defined in the other half, and the native Windows printing calls. EditPrinterProperties
 * sizes a devmode buffer for the printer's driver and shows the driver's advanced settings dialog.
 * When the driver reports success, it writes the new devmode into the printer settings and both
 * page settings. SupportsCollate queries the same driver and devmode to decide the collate
 * default. Every native buffer is freed in a finally block, and Dispose detaches the handlers
 * before the base form is disposed.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

	internal partial class PrintDialog : Form
	{
		/// <summary>
		/// Same value as the 96 DPI AutoScaleDimensions of the form.
		/// </summary>
		static float renderDpi=96F;

		private static int previewAreaWidth=215;

		private static int previewContentWidth=179;

		/// <summary>
		/// Matches the width set on the preview picture box in InitializeComponent.
		/// </summary>
		private static int previewBoxWidth=215;

		/// <summary>
		/// Matches the height set on the preview picture box in InitializeComponent.
		/// </summary>
		private static int previewBoxHeight=258;

		private static int previewBottomMargin=43;

		private static int controlSpacing=7;

		private static int previewBoxTop=16;
		
		private System.Windows.Forms.ComboBox printerNameComboBox;
		
		private System.Windows.Forms.CheckBox printAnnotationCheckBox;
		
		private System.Windows.Forms.Button lastPageButton;
		
		private System.Windows.Forms.Button nextPageButton;
		
		private System.Windows.Forms.Button previousPageButton;
		
		private System.Windows.Forms.Button firstPageButton;
		
		private System.Windows.Forms.Label printerNameLabel;
		
		private System.Windows.Forms.Label copiesLabel;
		
		private System.Windows.Forms.Label subsetLabel;
		
		private System.Windows.Forms.GroupBox printerGroupBox;
		
		private System.Windows.Forms.Button propertiesButton;
		
		private System.Windows.Forms.GroupBox previewGroupBox;
		
		private System.Windows.Forms.NumericUpDown copiesUpDown;
		
		private System.Windows.Forms.Button okButton;
		
		private System.Windows.Forms.Button cancelButton;
		
		private System.Windows.Forms.GroupBox printRangeGroupBox;
		
		private System.Windows.Forms.GroupBox moreOptionsGroupBox;
		
		private System.Windows.Forms.RadioButton pagesRadioButton;
		
		private System.Windows.Forms.RadioButton currentPageRadioButton;
		
		private System.Windows.Forms.RadioButton allPagesRadioButton;
		
		private System.Windows.Forms.RadioButton currentViewRadioButton;
		
		private System.Windows.Forms.TextBox pagesTextBox;
		
		private System.Windows.Forms.CheckBox reversePagesCheckBox;
		
		private System.Windows.Forms.ComboBox subsetComboBox;
		
		private System.Windows.Forms.GroupBox sizeGroupBox;
		
		private System.Windows.Forms.RadioButton fitRadioButton;
		
		private System.Windows.Forms.RadioButton shrinkRadioButton;
		
		private System.Windows.Forms.RadioButton actualSizeRadioButton;
		
		private System.Windows.Forms.GroupBox orientationGroupBox;
		
		private System.Windows.Forms.RadioButton landscapeRadioButton;
		
		private System.Windows.Forms.RadioButton portraitRadioButton;
		
		private System.Windows.Forms.RadioButton autoOrientationRadioButton;
		
		private System.Windows.Forms.CheckBox collateCheckBox;
		
		private System.Windows.Forms.Label previewPageNumberLabel;
		
		public System.Windows.Forms.PictureBox previewPictureBox;
		
		private System.Windows.Forms.TextBox pageNumberTextBox;
		
		/// <summary>
		/// Set by OnDialogLoad; until then, OnVisibleChanged does not call Prepare.
		/// </summary>
		private bool dialogFlag;
		
		private System.ComponentModel.Container components;
		
		/// <summary>
		/// ShowPreview recomputes the scale and offsets on each draw and assigns the same value to
		/// both scales, so the sheet keeps its shape.
		/// </summary>
		private float previewScaleX;
		
		private float previewScaleY;
		
		private float previewOffsetX;
		
		private float previewOffsetY;
		
		private ValueType boxedValue;
		
		/// <summary>
		/// The one PrintDocument this dialog changes and prints with; its PrinterSettings and
		/// DefaultPageSettings carry the chosen printer, copies, collate flag and orientation.
		/// </summary>
		private System.Drawing.Printing.PrintDocument printDocument;
		
		/// <summary>
		/// Null until Prepare first runs with a document open. The size, orientation and annotation
		/// handlers check it for null, and ShowPreview draws only after Prepare has set it.
		/// </summary>
		private PagePrinter pagePrinter;
		
		private BackgroundPainter backgroundPainter;
		
		/// <summary>
		/// Set once in the constructor. It supplies the document, render worker, current page,
		/// visible areas and progress overlay, and its window owns the driver dialog.
		/// </summary>
		private ViewerCanvas viewerCanvas;
		
		private ViewLayout pageLayout;
		
		/// <summary>
		/// A position in printPages, not a document page number.
		/// </summary>
		private int pageIndex;
		
		/// <summary>
		/// Page count read by Prepare; ParsePages rejects numbers above it, and an open range such
		/// as "4-" runs up to it.
		/// </summary>
		private int pageTotal;
		
		private int rangeStart;
		
		private int rangeEnd;
		
		/// <summary>
		/// True only once Prepare has read the document and set the controls; UpdatePages and
		/// ShowPreview return while it is false.
		/// </summary>
		private bool previewReady;
		
		/// <summary>
		/// One size per document page, indexed by zero-based page number and cut to whole units.
		/// </summary>
		private System.Collections.Generic.List<Dimensions> pageSizes;

		internal bool isDeleted;

		/// <summary>
		/// CharSet.Unicode binds the wide entry points, so the char* arguments are UTF-16 strings
		/// such as those from Marshal.StringToHGlobalUni.
		/// </summary>
		[DllImport("winspool.drv", CharSet = CharSet.Unicode)]
		private static extern unsafe int DocumentProperties(void* hWnd, void* hPrinter, char* pDeviceName, DevModeStruct* pDevModeOutput, DevModeStruct* pDevModeInput, uint fMode);

		[DllImport("winspool.drv", CharSet = CharSet.Unicode)]
		private static extern unsafe int AdvancedDocumentProperties(void* hWnd, void* hPrinter, char* pDeviceName, DevModeStruct* pDevModeOutput, DevModeStruct* pDevModeInput);

		[DllImport("winspool.drv", CharSet = CharSet.Unicode)]
		private static extern unsafe int DeviceCapabilities(char* pDevice, char* pPort, ushort fwCapability, char* pOutput, DevModeStruct* pDevMode);

		/// <summary>
		/// GlobalLock turns the handle from GetHdevmode into a pointer the native calls can read;
		/// it is paired with GlobalUnlock in EditPrinterProperties.
		/// </summary>
		[DllImport("kernel32.dll")]
		private static extern unsafe void* GlobalLock(void* hMem);

		[DllImport("kernel32.dll")]
		private static extern unsafe int GlobalUnlock(void* hMem);

		/// <summary>
		/// Opens the printer driver's own settings dialog for the selected printer. The result is
		/// applied only when the dialog returns 1; otherwise the document settings stay as they
		/// were.
		/// </summary>
		private unsafe void EditPrinterProperties()
		{
			// Zero handles mark buffers not yet allocated, so the finally block frees only those
			// that exist, even when a call throws.
			IntPtr newDevMode = (IntPtr)0;
			IntPtr devModeHandle = (IntPtr)0;
			IntPtr printerName = (IntPtr)0;
			try
			{
				// The viewer canvas window is passed as the owner window of the driver dialog.
				void* ownerWindow = this.viewerCanvas.Handle.ToPointer();
				// The devmode comes from the current PrinterSettings, so the driver dialog opens
				// on the printer and options chosen so far.
				devModeHandle = this.printDocument.PrinterSettings.GetHdevmode();
				void* devModeMemory = devModeHandle.ToPointer();
				// The devmode handle from GetHdevmode must be locked to get a pointer the native
				// calls can read.
				void* devMode = GlobalLock(devModeMemory);
				// The printer name is placed in unmanaged UTF-16 memory because the native calls
				// take a char pointer.
				printerName = Marshal.StringToHGlobalUni(this.printDocument.PrinterSettings.PrinterName);
				// Called with a null output buffer and mode 0, DocumentProperties returns the
				// required size, so the output buffer fits this driver's devmode.
				newDevMode = Marshal.AllocHGlobal(DocumentProperties(ownerWindow, null, (char*)((void*)printerName), null, (DevModeStruct*)devMode, 0));
				// The driver dialog starts from the current devmode and writes the user's choices
				// into newDevMode.
				int result = AdvancedDocumentProperties(ownerWindow, null, (char*)((void*)printerName), (DevModeStruct*)((void*)newDevMode), (DevModeStruct*)devMode);
				// Unlocked before the result is applied because the locked pointer is not used
				// again.
				GlobalUnlock(devModeMemory);
				if (result == 1)
				{
					// The same devmode goes to the printer settings, their default page settings
					// and the document's page settings so all three agree.
					this.printDocument.PrinterSettings.SetHdevmode(newDevMode);
					this.printDocument.PrinterSettings.DefaultPageSettings.SetHdevmode(newDevMode);
					this.printDocument.DefaultPageSettings.SetHdevmode(newDevMode);
					// In Auto mode the orientation buttons are left alone. Otherwise they follow
					// the orientation picked in the driver dialog.
					if (!this.autoOrientationRadioButton.Checked)
					{
						// The orientation is read back from PrinterSettings.DefaultPageSettings,
						// one of the three objects just updated. The other button is cleared
						// first; checking the new one, when it was not already checked, fires
						// OrientationChanged, which writes Landscape and redraws the preview.
						if (this.printDocument.PrinterSettings.DefaultPageSettings.Landscape)
						{
							this.portraitRadioButton.Checked = false;
							this.landscapeRadioButton.Checked = true;
						}
						else
						{
							this.landscapeRadioButton.Checked = false;
							this.portraitRadioButton.Checked = true;
						}
					}
				}
			}
			finally
			{
				// All three buffers are freed on every exit, including after an error or a
				// cancelled driver dialog.
				if (devModeHandle != (IntPtr)0)
				{
					Marshal.FreeHGlobal(devModeHandle);
				}
				if (newDevMode != (IntPtr)0)
				{
					Marshal.FreeHGlobal(newDevMode);
				}
				if (printerName != (IntPtr)0)
				{
					Marshal.FreeHGlobal(printerName);
				}
			}
		}
		private void LoadPrinters()
		{
			this.printerNameComboBox.Items.Clear();
			// The list is cleared first so reloading does not duplicate names; each item is a name
			// from PrinterSettings.InstalledPrinters.
			foreach (string text in PrinterSettings.InstalledPrinters)
			{
				this.printerNameComboBox.Items.Add(text);
			}
			// With a DropDownList combo box, setting Text selects an item only when the name is in
			// the list.
			this.printerNameComboBox.Text = this.printDocument.PrinterSettings.PrinterName;
		}
		
		internal bool _Deleted
		{
			get
			{
				return this.isDeleted;
			}
		}
		
		/// <summary>
		/// Undoes the handler subscriptions made in InitializeComponent. Each control is
		/// null-checked so this is safe if construction did not finish. Also disposes the
		/// components container.
		/// </summary>
		private void DetachEvents()
		{
			if (this.subsetComboBox != null)
			{
				this.subsetComboBox.SelectedIndexChanged -= new EventHandler(this.OnSubsetChanged);
			}
			if (this.collateCheckBox != null)
			{
				this.collateCheckBox.CheckedChanged -= new EventHandler(this.OnCollateCheckedChanged);
			}
			if (this.printAnnotationCheckBox != null)
			{
				this.printAnnotationCheckBox.CheckedChanged -= new EventHandler(this.OnPrintAnnotationCheckedChanged);
			}
			if (this.propertiesButton != null)
			{
				this.propertiesButton.Click -= new EventHandler(this.OnPropertiesClick);
			}
			if (this.printerNameComboBox != null)
			{
				this.printerNameComboBox.SelectedIndexChanged -= new EventHandler(this.OnPrinterNameChanged);
			}
			if (this.copiesUpDown != null)
			{
				this.copiesUpDown.ValueChanged -= new EventHandler(this.OnCopiesChanged);
			}
			if (this.printerGroupBox != null)
			{
				this.printerGroupBox.Click -= new EventHandler(this.OnBackgroundClick);
			}
			if (this.allPagesRadioButton != null)
			{
				this.allPagesRadioButton.CheckedChanged -= new EventHandler(this.OnAllPagesCheckedChanged);
			}
			if (this.currentPageRadioButton != null)
			{
				this.currentPageRadioButton.CheckedChanged -= new EventHandler(this.OnCurrentPageCheckedChanged);
			}
			if (this.pagesRadioButton != null)
			{
				this.pagesRadioButton.CheckedChanged -= new EventHandler(this.OnPagesCheckedChanged);
			}
			if (this.pagesTextBox != null)
			{
				this.pagesTextBox.Enter -= new EventHandler(this.OnPagesTextEnter);
				this.pagesTextBox.Leave -= new EventHandler(this.OnPagesTextLeave);
				this.pagesTextBox.TextChanged -= new EventHandler(this.OnPagesTextChanged);
			}
			if (this.subsetComboBox != null)
			{
				this.subsetComboBox.SelectedIndexChanged -= new EventHandler(this.OnSubsetChanged);
			}
			if (this.printRangeGroupBox != null)
			{
				this.printRangeGroupBox.Click -= new EventHandler(this.OnBackgroundClick);
			}
			if (this.pageNumberTextBox != null)
			{
				this.pageNumberTextBox.KeyPress -= new System.Windows.Forms.KeyPressEventHandler(this.OnPageNumberKeyPress);
				this.pageNumberTextBox.Leave -= new EventHandler(this.OnPageNumberLeave);
			}
			if (this.firstPageButton != null)
			{
				this.firstPageButton.Click -= new EventHandler(this.OnFirstPageClick);
			}
			if (this.previousPageButton != null)
			{
				this.previousPageButton.Click -= new EventHandler(this.OnPreviousPageClick);
			}
			if (this.nextPageButton != null)
			{
				this.nextPageButton.Click -= new EventHandler(this.OnNextPageClick);
			}
			if (this.lastPageButton != null)
			{
				this.lastPageButton.Click -= new EventHandler(this.OnLastPageClick);
			}
			if (this.previewGroupBox != null)
			{
				this.previewGroupBox.Click -= new EventHandler(this.OnBackgroundClick);
			}
			if (this.fitRadioButton != null)
			{
				this.fitRadioButton.CheckedChanged -= new EventHandler(this.OnFitCheckedChanged);
			}
			if (this.actualSizeRadioButton != null)
			{
				this.actualSizeRadioButton.CheckedChanged -= new EventHandler(this.OnActualSizeCheckedChanged);
			}
			if (this.shrinkRadioButton != null)
			{
				this.shrinkRadioButton.CheckedChanged -= new EventHandler(this.OnShrinkCheckedChanged);
			}
			if (this.sizeGroupBox != null)
			{
				this.sizeGroupBox.Click -= new EventHandler(this.OnBackgroundClick);
			}
			if (this.autoOrientationRadioButton != null)
			{
				this.autoOrientationRadioButton.CheckedChanged -= new EventHandler(this.OnAutoOrientationCheckedChanged);
			}
			if (this.landscapeRadioButton != null)
			{
				this.landscapeRadioButton.CheckedChanged -= new EventHandler(this.OnLandscapeCheckedChanged);
			}
			if (this.portraitRadioButton != null)
			{
				this.portraitRadioButton.CheckedChanged -= new EventHandler(this.OnPortraitCheckedChanged);
			}
			if (this.orientationGroupBox != null)
			{
				this.orientationGroupBox.Click -= new EventHandler(this.OnBackgroundClick);
			}
			if (this.okButton != null)
			{
				this.okButton.Click -= new EventHandler(this.OnOkClick);
			}
			// The form's own Load and Click handlers were added through base in
			// InitializeComponent and are removed the same way.
			base.Load -= new EventHandler(this.OnDialogLoad);
			base.Click -= new EventHandler(this.OnBackgroundClick);
			System.ComponentModel.Container container = this.components;
			if (container != null)
			{
				container.Dispose();
			}
		}

		private void Reserved()
		{
		}
		
		private void OnReversePagesCheckedChanged(object obj, EventArgs e)
		{
			// Both states rebuild the page list with keepPage false, so the preview returns to the
			// first position of the reordered list.
			if (this.reversePagesCheckBox.Checked)
			{
				this.OnReversePagesChecked(false);
				return;
			}
			this.OnReversePagesUnchecked(false);
		}
		
		/// <summary>
		/// Positions are chained: each group box is placed at the previous one's Bottom + 7, so a
		/// size must be set before its Bottom is read. The printer box ends at 84, giving range
		/// 91–273, size 280–365 and orientation 372–457. OK sits at 496 and ends at 519, so the
		/// client height is 526.
		/// </summary>
		private void InitializeComponent()
		{
			this.printerNameLabel = new System.Windows.Forms.Label();
			this.copiesLabel = new System.Windows.Forms.Label();
			this.subsetLabel = new System.Windows.Forms.Label();
			this.printerNameComboBox = new System.Windows.Forms.ComboBox();
			this.printerGroupBox = new System.Windows.Forms.GroupBox();
			this.printAnnotationCheckBox = new System.Windows.Forms.CheckBox();
			this.collateCheckBox = new System.Windows.Forms.CheckBox();
			this.copiesUpDown = new System.Windows.Forms.NumericUpDown();
			this.propertiesButton = new System.Windows.Forms.Button();
			this.previewGroupBox = new System.Windows.Forms.GroupBox();
			this.previewPictureBox = new System.Windows.Forms.PictureBox();
			this.previewPageNumberLabel = new System.Windows.Forms.Label();
			this.lastPageButton = new System.Windows.Forms.Button();
			this.nextPageButton = new System.Windows.Forms.Button();
			this.previousPageButton = new System.Windows.Forms.Button();
			this.firstPageButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.printRangeGroupBox = new System.Windows.Forms.GroupBox();
			this.moreOptionsGroupBox = new System.Windows.Forms.GroupBox();
			this.reversePagesCheckBox = new System.Windows.Forms.CheckBox();
			this.subsetComboBox = new System.Windows.Forms.ComboBox();
			this.pagesTextBox = new System.Windows.Forms.TextBox();
			this.pagesRadioButton = new System.Windows.Forms.RadioButton();
			this.currentPageRadioButton = new System.Windows.Forms.RadioButton();
			this.allPagesRadioButton = new System.Windows.Forms.RadioButton();
			this.currentViewRadioButton = new System.Windows.Forms.RadioButton();
			this.sizeGroupBox = new System.Windows.Forms.GroupBox();
			this.fitRadioButton = new System.Windows.Forms.RadioButton();
			this.shrinkRadioButton = new System.Windows.Forms.RadioButton();
			this.actualSizeRadioButton = new System.Windows.Forms.RadioButton();
			this.orientationGroupBox = new System.Windows.Forms.GroupBox();
			this.landscapeRadioButton = new System.Windows.Forms.RadioButton();
			this.portraitRadioButton = new System.Windows.Forms.RadioButton();
			this.autoOrientationRadioButton = new System.Windows.Forms.RadioButton();
			this.pageNumberTextBox = new System.Windows.Forms.TextBox();
			this.printerGroupBox.SuspendLayout();
			this.copiesUpDown.BeginInit();
			this.previewGroupBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)this.previewPictureBox).BeginInit();
			this.printRangeGroupBox.SuspendLayout();
			this.moreOptionsGroupBox.SuspendLayout();
			this.sizeGroupBox.SuspendLayout();
			this.orientationGroupBox.SuspendLayout();
			base.SuspendLayout();
			this.printerNameLabel.AutoSize = true;
			this.printerNameLabel.Location = new System.Drawing.Point(7, 20);
			this.printerNameLabel.Name = "printerNameLabel";
			this.printerNameLabel.Size = new System.Drawing.Size(35, 13);
			this.printerNameLabel.TabIndex = 1;
			this.printerNameLabel.Text = "Name";
			this.copiesLabel.AutoSize = true;
			this.copiesLabel.Location = new System.Drawing.Point(7, 47);
			this.copiesLabel.Name = "copiesLabel";
			this.copiesLabel.Size = new System.Drawing.Size(39, 13);
			this.copiesLabel.TabIndex = 2;
			this.copiesLabel.Text = "Copies";
			this.collateCheckBox.AutoSize = true;
			this.collateCheckBox.Enabled = true;
			this.collateCheckBox.Location = new System.Drawing.Point(104, 47);
			this.collateCheckBox.Name = "collate";
			this.collateCheckBox.Size = new System.Drawing.Size(58, 17);
			this.collateCheckBox.TabIndex = 9;
			this.collateCheckBox.Text = "collate";
			this.collateCheckBox.UseVisualStyleBackColor = true;
			this.collateCheckBox.CheckedChanged += new EventHandler(this.OnCollateCheckedChanged);
			this.printAnnotationCheckBox.AutoSize = true;
			this.printAnnotationCheckBox.Location = new System.Drawing.Point(192, 47);
			this.printAnnotationCheckBox.Name = "PrintAnnotation";
			this.printAnnotationCheckBox.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.printAnnotationCheckBox.Size = new System.Drawing.Size(98, 17);
			this.printAnnotationCheckBox.TabIndex = 10;
			this.printAnnotationCheckBox.Text = "Print Annotation";
			this.printAnnotationCheckBox.UseVisualStyleBackColor = true;
			this.printAnnotationCheckBox.CheckedChanged += new EventHandler(this.OnPrintAnnotationCheckedChanged);
			this.propertiesButton.Location = new System.Drawing.Point(340, 15);
			this.propertiesButton.Name = "printerProperties";
			this.propertiesButton.Size = new System.Drawing.Size(90, 23);
			this.propertiesButton.TabIndex = 7;
			this.propertiesButton.Text = "Properties";
			this.propertiesButton.UseVisualStyleBackColor = true;
			this.propertiesButton.Click += new EventHandler(this.OnPropertiesClick);
			this.printerNameComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.printerNameComboBox.FormattingEnabled = true;
			this.printerNameComboBox.Location = new System.Drawing.Point(53, 16);
			this.printerNameComboBox.MaxDropDownItems = 10;
			this.printerNameComboBox.Name = "PrinterName";
			this.printerNameComboBox.Size = new System.Drawing.Size(281, 23);
			this.printerNameComboBox.TabIndex = 6;
			this.printerNameComboBox.SelectedIndexChanged += new EventHandler(this.OnPrinterNameChanged);
			this.copiesUpDown.Location = new System.Drawing.Point(53, 44);
			this.copiesUpDown.Maximum = new decimal(new int[]
			{
				999,
				0,
				0,
				0
			});
			this.copiesUpDown.Minimum = new decimal(new int[]
			{
				1,
				0,
				0,
				0
			});
			this.copiesUpDown.Name = "numberOfCopies";
			this.copiesUpDown.Size = new System.Drawing.Size(45, 20);
			this.copiesUpDown.TabIndex = 8;
			this.copiesUpDown.Value = new decimal(new int[]
			{
				1,
				0,
				0,
				0
			});
			this.copiesUpDown.ValueChanged += new EventHandler(this.OnCopiesChanged);
			this.printerGroupBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f);
			this.printerGroupBox.Location = new System.Drawing.Point(10, 10);
			this.printerGroupBox.Name = "printer";
			this.printerGroupBox.Size = new System.Drawing.Size(507, 74);
			this.printerGroupBox.TabIndex = 7;
			this.printerGroupBox.TabStop = false;
			this.printerGroupBox.Text = "Printer";
			this.printerGroupBox.Click += new EventHandler(this.OnBackgroundClick);
			this.printerGroupBox.Controls.Add(this.printAnnotationCheckBox);
			this.printerGroupBox.Controls.Add(this.collateCheckBox);
			this.printerGroupBox.Controls.Add(this.copiesUpDown);
			this.printerGroupBox.Controls.Add(this.propertiesButton);
			this.printerGroupBox.Controls.Add(this.printerNameComboBox);
			this.printerGroupBox.Controls.Add(this.printerNameLabel);
			this.printerGroupBox.Controls.Add(this.copiesLabel);
			this.allPagesRadioButton.AutoSize = true;
			this.allPagesRadioButton.Checked = true;
			this.allPagesRadioButton.Location = new System.Drawing.Point(7, 14);
			this.allPagesRadioButton.Name = "printRangeAll";
			this.allPagesRadioButton.Size = new System.Drawing.Size(36, 17);
			this.allPagesRadioButton.TabIndex = 0;
			this.allPagesRadioButton.TabStop = true;
			this.allPagesRadioButton.Text = "All";
			this.allPagesRadioButton.UseVisualStyleBackColor = true;
			this.allPagesRadioButton.CheckedChanged += new EventHandler(this.OnAllPagesCheckedChanged);
			this.currentPageRadioButton.AutoSize = true;
			this.currentPageRadioButton.Location = new System.Drawing.Point(7, 37);
			this.currentPageRadioButton.Name = "printRangeCurrentPage";
			this.currentPageRadioButton.Size = new System.Drawing.Size(86, 17);
			this.currentPageRadioButton.TabIndex = 1;
			this.currentPageRadioButton.TabStop = true;
			this.currentPageRadioButton.Text = "Current page";
			this.currentPageRadioButton.UseVisualStyleBackColor = true;
			this.currentPageRadioButton.CheckedChanged += new EventHandler(this.OnCurrentPageCheckedChanged);
			this.pagesRadioButton.AutoSize = true;
			this.pagesRadioButton.Location = new System.Drawing.Point(7, 60);
			this.pagesRadioButton.Name = "printRangePages";
			this.pagesRadioButton.Size = new System.Drawing.Size(58, 17);
			this.pagesRadioButton.TabIndex = 13;
			this.pagesRadioButton.TabStop = true;
			this.pagesRadioButton.Text = "Pages:";
			this.pagesRadioButton.UseVisualStyleBackColor = true;
			this.pagesRadioButton.CheckedChanged += new EventHandler(this.OnPagesCheckedChanged);
			this.currentViewRadioButton.AutoSize = true;
			this.currentViewRadioButton.Location = new System.Drawing.Point(7, 83);
			this.currentViewRadioButton.Name = "printRangePages";
			this.currentViewRadioButton.Size = new System.Drawing.Size(58, 17);
			this.currentViewRadioButton.TabIndex = 13;
			this.currentViewRadioButton.TabStop = true;
			this.currentViewRadioButton.Text = "CurrentView";
			this.currentViewRadioButton.UseVisualStyleBackColor = true;
			this.currentViewRadioButton.CheckedChanged += new EventHandler(this.OnCurrentViewCheckedChanged);
			this.pagesTextBox.Location = new System.Drawing.Point(70, 59);
			this.pagesTextBox.Name = "printRangePagesBox";
			this.pagesTextBox.Size = new System.Drawing.Size(109, 20);
			this.pagesTextBox.TabIndex = 14;
			this.pagesTextBox.Enter += new EventHandler(this.OnPagesTextEnter);
			this.pagesTextBox.Leave += new EventHandler(this.OnPagesTextLeave);
			this.pagesTextBox.TextChanged += new EventHandler(this.OnPagesTextChanged);
			this.subsetLabel.AutoSize = true;
			this.subsetLabel.Location = new System.Drawing.Point(7, 25);
			this.subsetLabel.Name = "printRangeSubsetLabel";
			this.subsetLabel.Size = new System.Drawing.Size(43, 13);
			this.subsetLabel.TabIndex = 3;
			this.subsetLabel.Text = "Subset:";
			this.subsetComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.subsetComboBox.FormattingEnabled = true;
			this.subsetComboBox.Items.AddRange(new object[]
			{
				"All pages in range",
				"Odd pages only",
				"Even pages only"
			});
			this.subsetComboBox.Location = new System.Drawing.Point(55, 20);
			this.subsetComboBox.Name = "printRangeSubset";
			this.subsetComboBox.Size = new System.Drawing.Size(171, 21);
			this.subsetComboBox.TabIndex = 16;
			this.subsetComboBox.SelectedIndexChanged += new EventHandler(this.OnSubsetChanged);
			this.reversePagesCheckBox.AutoSize = true;
			this.reversePagesCheckBox.Enabled = true;
			this.reversePagesCheckBox.Location = new System.Drawing.Point(7, 48);
			this.reversePagesCheckBox.Name = "printRangeReversePages";
			this.reversePagesCheckBox.Size = new System.Drawing.Size(98, 17);
			this.reversePagesCheckBox.TabIndex = 17;
			this.reversePagesCheckBox.Text = "Reverse pages";
			this.reversePagesCheckBox.UseVisualStyleBackColor = true;
			this.reversePagesCheckBox.CheckedChanged += new EventHandler(this.OnReversePagesCheckedChanged);
			this.printRangeGroupBox.Location = new System.Drawing.Point(10, this.printerGroupBox.Bottom + 7);
			this.printRangeGroupBox.Name = "printRange";
			this.printRangeGroupBox.Size = new System.Drawing.Size(271, 182);
			this.printRangeGroupBox.TabIndex = 12;
			this.printRangeGroupBox.TabStop = false;
			this.printRangeGroupBox.Text = "Print Range";
			this.printRangeGroupBox.Click += new EventHandler(this.OnBackgroundClick);
			this.printRangeGroupBox.Controls.Add(this.pagesTextBox);
			this.printRangeGroupBox.Controls.Add(this.pagesRadioButton);
			this.printRangeGroupBox.Controls.Add(this.currentPageRadioButton);
			this.printRangeGroupBox.Controls.Add(this.allPagesRadioButton);
			this.printRangeGroupBox.Controls.Add(this.moreOptionsGroupBox);
			this.printRangeGroupBox.Controls.Add(this.currentViewRadioButton);
			this.moreOptionsGroupBox.Location = new System.Drawing.Point(10, 103);
			this.moreOptionsGroupBox.Name = "moreOptions";
			this.moreOptionsGroupBox.Size = new System.Drawing.Size(240, 70);
			this.moreOptionsGroupBox.TabIndex = 12;
			this.moreOptionsGroupBox.TabStop = false;
			this.moreOptionsGroupBox.Text = "More Options";
			this.moreOptionsGroupBox.Controls.Add(this.reversePagesCheckBox);
			this.moreOptionsGroupBox.Controls.Add(this.subsetComboBox);
			this.moreOptionsGroupBox.Controls.Add(this.subsetLabel);
			this.previewPictureBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.previewPictureBox.Location = new System.Drawing.Point(7, 16);
			this.previewPictureBox.Name = "pictureBox1";
			this.previewPictureBox.Size = new System.Drawing.Size(previewBoxWidth, previewBoxHeight);
			this.previewPictureBox.TabIndex = 8;
			this.previewPictureBox.TabStop = false;
			this.pageNumberTextBox.AutoSize = true;
			this.pageNumberTextBox.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.pageNumberTextBox.Location = new System.Drawing.Point(80, this.previewPictureBox.Bottom + 10);
			this.pageNumberTextBox.Name = "pageNumberTextbox";
			this.pageNumberTextBox.MinimumSize = new System.Drawing.Size(23, 8);
			this.pageNumberTextBox.TabIndex = 3;
			this.pageNumberTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnPageNumberKeyPress);
			this.pageNumberTextBox.Leave += new EventHandler(this.OnPageNumberLeave);
			this.pageNumberTextBox.TextChanged += new EventHandler(this.OnPageNumberTextChanged);
			this.previewPageNumberLabel.AutoSize = true;
			this.previewPageNumberLabel.Location = new System.Drawing.Point(this.pageNumberTextBox.Right, this.pageNumberTextBox.Location.Y + 3);
			this.previewPageNumberLabel.Name = "previewPageNumberLabel";
			this.previewPageNumberLabel.Size = new System.Drawing.Size(24, 13);
			this.previewPageNumberLabel.TabIndex = 7;
			this.previewPageNumberLabel.Text = "0/0";
			this.firstPageButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.firstPageButton.FlatAppearance.BorderSize = 0;
			this.firstPageButton.Location = new System.Drawing.Point(58, this.pageNumberTextBox.Bottom + 7);
			this.firstPageButton.Name = "firstPageButton";
			this.firstPageButton.Size = new System.Drawing.Size(27, 23);
			this.firstPageButton.TabIndex = 3;
			this.firstPageButton.Text = "";
			this.firstPageButton.UseVisualStyleBackColor = true;
			this.firstPageButton.Click += new EventHandler(this.OnFirstPageClick);
			this.previousPageButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.previousPageButton.FlatAppearance.BorderSize = 0;
			this.previousPageButton.Location = new System.Drawing.Point(88, this.pageNumberTextBox.Bottom + 7);
			this.previousPageButton.Name = "previousPageButton";
			this.previousPageButton.Size = new System.Drawing.Size(27, 23);
			this.previousPageButton.TabIndex = 4;
			this.previousPageButton.Text = "";
			this.previousPageButton.UseVisualStyleBackColor = true;
			this.previousPageButton.Click += new EventHandler(this.OnPreviousPageClick);
			this.previousPageButton.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.nextPageButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.nextPageButton.FlatAppearance.BorderSize = 0;
			this.nextPageButton.Location = new System.Drawing.Point(118, this.pageNumberTextBox.Bottom + 7);
			this.nextPageButton.Name = "NextPageButton";
			this.nextPageButton.Size = new System.Drawing.Size(27, 23);
			this.nextPageButton.TabIndex = 5;
			this.nextPageButton.Text = "";
			this.nextPageButton.UseVisualStyleBackColor = true;
			this.nextPageButton.Click += new EventHandler(this.OnNextPageClick);
			this.lastPageButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.lastPageButton.FlatAppearance.BorderSize = 0;
			this.lastPageButton.Location = new System.Drawing.Point(148, this.pageNumberTextBox.Bottom + 7);
			this.lastPageButton.Name = "LastPageButton";
			this.lastPageButton.Size = new System.Drawing.Size(27, 23);
			this.lastPageButton.TabIndex = 6;
			this.lastPageButton.Text = "";
			this.lastPageButton.UseVisualStyleBackColor = true;
			this.lastPageButton.Click += new EventHandler(this.OnLastPageClick);
			this.previewGroupBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.previewGroupBox.Location = new System.Drawing.Point(this.printRangeGroupBox.Right + 7, this.printerGroupBox.Bottom + 7);
			this.previewGroupBox.Name = "preview";
			this.previewGroupBox.Size = new System.Drawing.Size(229, 342);
			this.previewGroupBox.TabIndex = 8;
			this.previewGroupBox.TabStop = false;
			this.previewGroupBox.Text = "preview";
			this.previewGroupBox.Click += new EventHandler(this.OnBackgroundClick);
			this.previewGroupBox.Controls.Add(this.previewPictureBox);
			this.previewGroupBox.Controls.Add(this.previewPageNumberLabel);
			this.previewGroupBox.Controls.Add(this.lastPageButton);
			this.previewGroupBox.Controls.Add(this.nextPageButton);
			this.previewGroupBox.Controls.Add(this.previousPageButton);
			this.previewGroupBox.Controls.Add(this.firstPageButton);
			this.previewGroupBox.Controls.Add(this.pageNumberTextBox);
			this.fitRadioButton.AutoSize = true;
			this.fitRadioButton.Checked = true;
			this.fitRadioButton.Location = new System.Drawing.Point(7, 14);
			this.fitRadioButton.Name = "sizeFit";
			this.fitRadioButton.Size = new System.Drawing.Size(36, 17);
			this.fitRadioButton.TabIndex = 2;
			this.fitRadioButton.TabStop = true;
			this.fitRadioButton.Text = "Fit";
			this.fitRadioButton.UseVisualStyleBackColor = true;
			this.fitRadioButton.CheckedChanged += new EventHandler(this.OnFitCheckedChanged);
			this.actualSizeRadioButton.AutoSize = true;
			this.actualSizeRadioButton.Location = new System.Drawing.Point(7, 37);
			this.actualSizeRadioButton.Name = "sizeActualSize";
			this.actualSizeRadioButton.Size = new System.Drawing.Size(76, 17);
			this.actualSizeRadioButton.TabIndex = 0;
			this.actualSizeRadioButton.TabStop = true;
			this.actualSizeRadioButton.Text = "Actual size";
			this.actualSizeRadioButton.UseVisualStyleBackColor = true;
			this.actualSizeRadioButton.CheckedChanged += new EventHandler(this.OnActualSizeCheckedChanged);
			this.shrinkRadioButton.AutoSize = true;
			this.shrinkRadioButton.Location = new System.Drawing.Point(7, 60);
			this.shrinkRadioButton.Name = "sizeShrinkOversizedPages";
			this.shrinkRadioButton.Size = new System.Drawing.Size(135, 17);
			this.shrinkRadioButton.TabIndex = 1;
			this.shrinkRadioButton.TabStop = true;
			this.shrinkRadioButton.Text = "Shrink oversized pages";
			this.shrinkRadioButton.UseVisualStyleBackColor = true;
			this.shrinkRadioButton.CheckedChanged += new EventHandler(this.OnShrinkCheckedChanged);
			this.sizeGroupBox.Controls.Add(this.fitRadioButton);
			this.sizeGroupBox.Controls.Add(this.shrinkRadioButton);
			this.sizeGroupBox.Controls.Add(this.actualSizeRadioButton);
			this.sizeGroupBox.Location = new System.Drawing.Point(10, this.printRangeGroupBox.Bottom + 7);
			this.sizeGroupBox.Click += new EventHandler(this.OnBackgroundClick);
			this.sizeGroupBox.Name = "Size";
			this.sizeGroupBox.Size = new System.Drawing.Size(271, 85);
			this.sizeGroupBox.TabIndex = 13;
			this.sizeGroupBox.TabStop = false;
			this.sizeGroupBox.Text = "Size";
			this.autoOrientationRadioButton.AutoSize = true;
			this.autoOrientationRadioButton.Checked = true;
			this.autoOrientationRadioButton.Location = new System.Drawing.Point(7, 14);
			this.autoOrientationRadioButton.Name = "orientationAuto";
			this.autoOrientationRadioButton.Size = new System.Drawing.Size(47, 17);
			this.autoOrientationRadioButton.TabIndex = 0;
			this.autoOrientationRadioButton.TabStop = true;
			this.autoOrientationRadioButton.Text = "Auto";
			this.autoOrientationRadioButton.UseVisualStyleBackColor = true;
			this.autoOrientationRadioButton.CheckedChanged += new EventHandler(this.OnAutoOrientationCheckedChanged);
			this.landscapeRadioButton.AutoSize = true;
			this.landscapeRadioButton.Location = new System.Drawing.Point(7, 37);
			this.landscapeRadioButton.Name = "orientationLandscape";
			this.landscapeRadioButton.Size = new System.Drawing.Size(78, 17);
			this.landscapeRadioButton.TabIndex = 2;
			this.landscapeRadioButton.TabStop = true;
			this.landscapeRadioButton.Text = "Landscape";
			this.landscapeRadioButton.UseVisualStyleBackColor = true;
			this.landscapeRadioButton.CheckedChanged += new EventHandler(this.OnLandscapeCheckedChanged);
			this.portraitRadioButton.AutoSize = true;
			this.portraitRadioButton.Location = new System.Drawing.Point(7, 60);
			this.portraitRadioButton.Name = "orientationPortrait";
			this.portraitRadioButton.Size = new System.Drawing.Size(58, 17);
			this.portraitRadioButton.TabIndex = 1;
			this.portraitRadioButton.TabStop = true;
			this.portraitRadioButton.Text = "Portrait";
			this.portraitRadioButton.UseVisualStyleBackColor = true;
			this.portraitRadioButton.CheckedChanged += new EventHandler(this.OnPortraitCheckedChanged);
			this.orientationGroupBox.Controls.Add(this.landscapeRadioButton);
			this.orientationGroupBox.Controls.Add(this.portraitRadioButton);
			this.orientationGroupBox.Controls.Add(this.autoOrientationRadioButton);
			this.orientationGroupBox.Click += new EventHandler(this.OnBackgroundClick);
			this.orientationGroupBox.Location = new System.Drawing.Point(10, this.sizeGroupBox.Bottom + 7);
			this.orientationGroupBox.Name = "orientation";
			this.orientationGroupBox.Size = new System.Drawing.Size(271, 85);
			this.orientationGroupBox.TabIndex = 14;
			this.orientationGroupBox.TabStop = false;
			this.orientationGroupBox.Text = "Orientation";
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(332, this.orientationGroupBox.Bottom + 39);
			this.okButton.Name = "printOkButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 10;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new EventHandler(this.OnOkClick);
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(424, this.orientationGroupBox.Bottom + 39);
			this.cancelButton.Name = "printCancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 11;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			base.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(renderDpi, renderDpi);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			base.CancelButton = this.cancelButton;
			base.ClientSize = new System.Drawing.Size(533, this.okButton.Bottom + 7);
			base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			base.Controls.Add(this.orientationGroupBox);
			base.Controls.Add(this.sizeGroupBox);
			base.Controls.Add(this.printRangeGroupBox);
			base.Controls.Add(this.cancelButton);
			base.Controls.Add(this.okButton);
			base.Controls.Add(this.previewGroupBox);
			base.Controls.Add(this.printerGroupBox);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f);
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "PrintDialogue";
			base.ShowIcon = false;
			base.ShowInTaskbar = false;
			base.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Print";
			base.Load += new EventHandler(this.OnDialogLoad);
			this.printerGroupBox.ResumeLayout(false);
			this.printerGroupBox.PerformLayout();
			this.copiesUpDown.EndInit();
			this.previewGroupBox.ResumeLayout(false);
			this.previewGroupBox.PerformLayout();
			((System.ComponentModel.ISupportInitialize)this.previewPictureBox).EndInit();
			this.printRangeGroupBox.ResumeLayout(false);
			this.printRangeGroupBox.PerformLayout();
			this.moreOptionsGroupBox.ResumeLayout(false);
			this.moreOptionsGroupBox.PerformLayout();
			this.sizeGroupBox.ResumeLayout(false);
			this.sizeGroupBox.PerformLayout();
			this.orientationGroupBox.ResumeLayout(false);
			this.orientationGroupBox.PerformLayout();
			base.Click += new EventHandler(this.OnBackgroundClick);
			base.ResumeLayout(false);
		}
		
		/// <summary>
		/// Returns true only if the driver reports collation support and the collate flag is set in
		/// the printer's current devmode; either test failing gives false. Both native buffers are
		/// freed in finally, even if a call throws.
		/// </summary>
		private unsafe bool SupportsCollate()
		{
			// Null pointers mark buffers not yet allocated, so the finally block frees only what
			// exists.
			char* printerName = null;
			DevModeStruct* devMode = null;
			bool result;
			try
			{
				// The name is marshalled once and used for all three native calls.
				IntPtr printerNameMemory = Marshal.StringToHGlobalUni(this.printDocument.PrinterSettings.PrinterName);
				printerName = (char*)((void*)printerNameMemory);
				// Called with no output buffer and mode 0, DocumentProperties returns the byte
				// size of the printer's devmode, so this buffer fits that driver.
				devMode = (DevModeStruct*)((void*)Marshal.AllocHGlobal(DocumentProperties(null, null, printerName, null, null, 0)));
				// Mode 2 fills the buffer with the printer's current settings, which the flag test
				// below reads.
				DocumentProperties(null, null, printerName, devMode, null, 2);
				// Because of &&, the devmode flag test runs only when DeviceCapabilities returns
				// 1.
				if (DeviceCapabilities(printerName, null, 22, null, null) == 1 && (*(int*)((byte*)devMode + 72) & 32768) == 32768)
				{
					result = true;
				}
				else
				{
					result = false;
				}
			}
			finally
			{
				if (printerName != null)
				{
					Marshal.FreeHGlobal((IntPtr)((void*)printerName));
				}
				if (devMode != null)
				{
					Marshal.FreeHGlobal((IntPtr)((void*)devMode));
				}
			}
			// result is set on every path that reaches this line, since an exception leaves the
			// method before it.
			return result;
		}
		
		/// <summary>
		/// DetachEvents runs in try so the base dispose still happens if detaching throws.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					this.DetachEvents();
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
			{
				// With disposing false only the base runs, so no managed control is touched.
				base.Dispose(false);
			}
		}
	}

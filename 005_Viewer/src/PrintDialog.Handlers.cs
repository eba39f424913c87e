/*
 * Keeps the print dialog's state in step with its controls. Prepare reads the viewer's document
 * when the dialog is shown and creates or updates the PagePrinter. After that, each control
 * handler changes one setting and then calls UpdatePages or ShowPreview. Two fields are shared:
 * printPages holds zero-based document pages in print order, and pageIndex is a position in that
 * list. BuildPages recomputes the list from rangeButton, the page text, the subset and the reverse
 * box. OK rebuilds the list and keeps the dialog open while it is empty; PrintPages then hands the
 * list to the PagePrinter and runs PrintDocument.Print.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using ceTe.BelleTor.Viewer;


	/// <summary>
	/// The print dialog: range (all, current page, page list, current view), subset, reverse,
	/// size (fit, actual, shrink), orientation, copies, collate and a preview of each chosen page.
	/// PrintPages prints what OK accepted through PagePrinter and raises the print events.
	/// </summary>
	internal partial class PrintDialog
	{
		private List<int> printPages = new List<int>();

		private RenderWorker printWorker;

		private bool printing;

		/// <summary>The checked range button (its CheckedChanged comes before the others are cleared).</summary>
		private RadioButton rangeButton;

		internal PrintDialog(PdfViewer viewer)
		{
			// InitializeComponent leaves the navigation buttons' text empty, so it is set here
			// afterwards; rangeButton starts on All to match the button InitializeComponent
			// checks.
			this.viewerCanvas = viewer.Canvas;
			this.printDocument = new System.Drawing.Printing.PrintDocument();
			this.InitializeComponent();
			this.rangeButton = this.allPagesRadioButton;
			this.firstPageButton.Text = "|<";
			this.previousPageButton.Text = "<";
			this.nextPageButton.Text = ">";
			this.lastPageButton.Text = ">|";
		}

		/// <summary>True while PrintPages runs (the overlay lets other clicks through).</summary>
		internal bool Printing
		{
			get { return this.printing; }
		}

		/// <summary>The driver dialogs and devmode calls exist only on Windows; elsewhere PrinterSettings answers.</summary>
		private static bool OnWindows
		{
			get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
		}

		/// <summary>Reads the open document; runs whenever the dialog is shown.</summary>
		private void Prepare()
		{
			PdfDocument document = this.viewerCanvas.ParentViewer.Document;
			RenderWorker worker = this.viewerCanvas.Worker;
			// With no open document or render worker, the dialog keeps whatever state it had
			// before.
			if (document == null || worker == null)
				return;
			// previewReady stays false while the controls below are set, so the change events they
			// raise return early from UpdatePages and ShowPreview instead of drawing a half-set
			// state.
			this.previewReady = false;
			this.pageTotal = document.PageCount;
			this.pageSizes = new List<Dimensions>();
			for (int i = 0; i < this.pageTotal; i++)
			{
				PdfPage page = document.GetPage(i + 1);
				this.pageSizes.Add(new Dimensions { Width = (int)page.Width, Height = (int)page.Height });
			}
			// A new PagePrinter is made only the first time or after the canvas's worker changes.
			// Otherwise the existing one keeps its size and annotation settings and only takes the
			// new page sizes, viewer and AutoRotate. Its two size flags use the same mapping as
			// SizeModeChanged.
			if (this.pagePrinter == null || this.printWorker != worker)
			{
				this.pagePrinter = new PagePrinter(worker, worker.Cache, this.pageSizes.ToArray(), !this.actualSizeRadioButton.Checked, this.fitRadioButton.Checked, this.printAnnotationCheckBox.Checked, StateToggle.Disabled);
				this.printWorker = worker;
			}
			this.pagePrinter.PageSizes = this.pageSizes.ToArray();
			this.pagePrinter.Viewer = this.viewerCanvas.ParentViewer;
			this.pagePrinter.AutoRotate = this.autoOrientationRadioButton.Checked;
			// A blank list, or one no longer valid for this document, is reset to every page: for
			// a 3-page document "5-9" becomes "1-3", and for a 1-page document it becomes "1".
			if (this.pagesTextBox.Text.Length == 0 || this.ParsePages(this.pagesTextBox.Text) == null)
				this.pagesTextBox.Text = this.pageTotal > 1 ? "1-" + this.pageTotal : "1";
			if (this.subsetComboBox.SelectedIndex < 0)
				this.subsetComboBox.SelectedIndex = 0;
			// Copies are clamped to the up-down's range of 1 to 999, because NumericUpDown throws
			// on a value outside Minimum and Maximum.
			this.copiesUpDown.Value = Math.Max(1, Math.Min(999, (int)this.printDocument.PrinterSettings.Copies));
			this.collateCheckBox.Checked = this.CollateSet();
			this.previewReady = true;
			this.UpdatePages(false);
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			// dialogFlag is set only by OnDialogLoad, so visibility changes before the first load
			// do not run Prepare.
			if (this.Visible && this.dialogFlag)
				this.Prepare();
		}

		private bool CollateSet()
		{
			if (OnWindows)
				return this.SupportsCollate();
			return this.printDocument.PrinterSettings.Collate;
		}

		/// <summary>"1-3, 5" to zero-based pages; null when a part is not a page number or range of this document.</summary>
		private List<int> ParsePages(string text)
		{
			List<int> list = new List<int>();
			// Example with pageTotal 6: "1-3, 5" gives [0, 1, 2, 4] and "4-" gives [3, 4, 5].
			// Empty parts, as in "1,,2", are skipped. Duplicates stay, so "1, 1" lists page 0
			// twice and it prints twice.
			foreach (string item in text.Split(','))
			{
				string part = item.Trim();
				if (part.Length == 0)
					continue;
				string[] ends = part.Split('-');
				int from, to;
				if (ends.Length > 2 || !int.TryParse(ends[0].Trim(), out from))
					return null;
				if (ends.Length == 1)
					to = from;
				else if (ends[1].Trim().Length == 0)
					to = this.pageTotal;
				else if (!int.TryParse(ends[1].Trim(), out to))
					return null;
				// A reversed range such as "3-1", a page 0 or a page past the end rejects the
				// whole text, not just that part; "-3" has already failed above because its first
				// end is empty.
				if (from < 1 || to > this.pageTotal || from > to)
					return null;
				for (int page = from; page <= to; page++)
					list.Add(page - 1);
			}
			return list.Count == 0 ? null : list;
		}

		/// <summary>The pages the range, subset and reverse settings choose, in print order.</summary>
		private List<int> BuildPages()
		{
			List<int> list = new List<int>();
			if (this.rangeButton == this.pagesRadioButton)
				list = this.ParsePages(this.pagesTextBox.Text) ?? list;
			else if (this.rangeButton == this.currentPageRadioButton || this.rangeButton == this.currentViewRadioButton)
				list.Add(this.viewerCanvas.CurrentPageIndex);
			else
				for (int page = 0; page < this.pageTotal; page++)
					list.Add(page);
			int subset = this.subsetComboBox.SelectedIndex;
			// Subset 1 keeps odd page numbers and subset 2 keeps even ones, counted by 1-based
			// document page, not by position in the list: "2-5" with subset 1 keeps pages 3 and 5.
			if (subset > 0)
				list = list.FindAll(page => (page + 1) % 2 == (subset == 1 ? 1 : 0));
			// Reversing comes after the subset, so "1-5" with odd pages and reverse checked prints
			// 5, 3, 1.
			if (this.reversePagesCheckBox.Checked)
				list.Reverse();
			return list;
		}

		private void UpdatePages(bool keepPage)
		{
			if (!this.previewReady)
				return;
			this.printPages = this.BuildPages();
			// keepPage holds the preview on the same list position only while that position still
			// exists; both reverse handlers pass false.
			if (!keepPage || this.pageIndex >= this.printPages.Count)
				this.pageIndex = 0;
			this.ShowPreview();
		}

		/// <summary>Draws the paper with the preview page placed as it will print.</summary>
		private void ShowPreview()
		{
			if (!this.previewReady)
				return;
			int count = this.printPages.Count;
			this.previewPageNumberLabel.Text = "/" + count;
			this.pageNumberTextBox.Text = count == 0 ? "0" : (this.pageIndex + 1).ToString();
			// The bitmap is 2 pixels narrower and shorter than the picture box, leaving room for
			// the box's FixedSingle border.
			Bitmap image = new Bitmap(previewBoxWidth - 2, previewBoxHeight - 2);
			using (Graphics graphics = Graphics.FromImage(image))
			{
				graphics.Clear(SystemColors.Control);
				PageSettings settings = this.printDocument.DefaultPageSettings;
				Rectangle paper = settings.Bounds;
				if (count > 0 && paper.Width > 0 && paper.Height > 0)
				{
					// One scale for both axes keeps the sheet's shape, with at least 4 pixels on
					// each side. Example: a 213x256 image and 850x1100 paper bounds give
					// min(205/850, 248/1100) = 0.2255, a 191.6x248 sheet placed at offset (10.7,
					// 4).
					this.previewScaleX = this.previewScaleY = Math.Min((image.Width - 8f) / paper.Width, (image.Height - 8f) / paper.Height);
					this.previewOffsetX = (image.Width - paper.Width * this.previewScaleX) / 2;
					this.previewOffsetY = (image.Height - paper.Height * this.previewScaleY) / 2;
					RectangleF sheet = new RectangleF(this.previewOffsetX, this.previewOffsetY, paper.Width * this.previewScaleX, paper.Height * this.previewScaleY);
					graphics.FillRectangle(Brushes.White, sheet);
					// The transform lets Preview draw in paper units; it is reset before the
					// outline so the border is drawn in pixels.
					graphics.TranslateTransform(this.previewOffsetX, this.previewOffsetY);
					graphics.ScaleTransform(this.previewScaleX, this.previewScaleY);
					this.pagePrinter.Pages = this.printPages.ToArray();
					this.pagePrinter.Region = this.RegionToPrint();
					this.pagePrinter.Preview(graphics, settings, this.pageIndex);
					graphics.ResetTransform();
					graphics.DrawRectangle(Pens.Black, sheet.X, sheet.Y, sheet.Width - 1, sheet.Height - 1);
				}
			}
			// The old image is disposed only after the box holds the new one, so the box never
			// paints a disposed bitmap.
			Image old = this.previewPictureBox.Image;
			this.previewPictureBox.Image = image;
			if (old != null)
				old.Dispose();
		}

		/// <summary>The visible part of the current page (Current view), else empty.</summary>
		private RectangleF RegionToPrint()
		{
			if (this.rangeButton != this.currentViewRadioButton)
				return RectangleF.Empty;
			int current = this.viewerCanvas.CurrentPageIndex + 1;
			foreach (PageVisibleArea area in this.viewerCanvas.GetVisibleAreas())
				if (area.PageNumber == current)
					return RectangleF.FromLTRB(area.Left, area.Top, area.Right, area.Bottom);
			return RectangleF.Empty;
		}

		private void GoToPreviewPage(int index)
		{
			if (this.printPages.Count == 0)
				return;
			// Clamping turns -1 from Previous on the first position into 0, and a typed number
			// past the end into the last position.
			this.pageIndex = Math.Max(0, Math.Min(this.printPages.Count - 1, index));
			this.ShowPreview();
		}

		/// <summary>
		/// Prints the pages OK accepted: DocumentPrinting (cancellable), PagePrinting before each page
		/// (a cancelled page is skipped), DocumentPrinted after. The progress overlay shows the page
		/// being printed; closing it stops after that page.
		/// </summary>
		internal void PrintPages()
		{
			PdfViewer viewer = this.viewerCanvas.ParentViewer;
			PdfDocument document = viewer.Document;
			if (document == null || this.printPages.Count == 0)
				return;
			// DocumentPrinting is raised before anything is set up, so a cancel leaves the printer
			// settings and the overlay untouched.
			DocumentPrintingEventArgs args = new DocumentPrintingEventArgs(document, this.printDocument.PrinterSettings.PrinterName);
			viewer.RaiseDocumentPrinting(args);
			if (args.CancelPrinting)
				return;
			this.pagePrinter.Pages = this.printPages.ToArray();
			this.pagePrinter.Region = this.RegionToPrint();
			// When Start returns false, nothing is printed and DocumentPrinted is not raised.
			if (!this.pagePrinter.Start())
				return;
			// Off Windows the spooler turns "landscape" jobs once more: a turned paper size prints the sheet as shown.
			PageSettings settings = this.printDocument.DefaultPageSettings;
			PaperSize paper = settings.PaperSize;
			bool landscape = this.landscapeRadioButton.Checked;
			settings.Landscape = landscape && OnWindows;
			// Example off Windows: Letter paper of 850x1100 with Landscape chosen becomes an
			// 1100x850 paper size while Landscape stays false. The finally block below restores
			// both values.
			if (landscape && !OnWindows && paper.Width < paper.Height)
				settings.PaperSize = new PaperSize(paper.PaperName, paper.Height, paper.Width);
			ProgressOverlay overlay = this.viewerCanvas.ShowProgress(this.printPages.Count);
			// Closing the overlay hides it, and that aborts the job. This handler is removed in
			// finally before the overlay is hidden there, so a normal end does not call Abort.
			EventHandler closed = (sender, e) => { if (!overlay.Visible) this.pagePrinter.Abort(); };
			// The report shows the document page: with printPages [4, 2, 0] and PageIndex 1 it
			// reports 2 of 3 and "Printing page 3". It is added before OnPrintPage, so it runs
			// first for each page.
			PrintPageEventHandler progress = (sender, e) => overlay.Report(this.pagePrinter.PageIndex + 1, this.printPages.Count, "Printing page " + (this.printPages[this.pagePrinter.PageIndex] + 1));
			overlay.VisibleChanged += closed;
			this.printDocument.PrintPage += progress;
			this.printDocument.PrintPage += new PrintPageEventHandler(this.pagePrinter.OnPrintPage);
			this.printing = true;
			try
			{
				this.printDocument.DocumentName = "PDF document";
				this.printDocument.Print();
			}
			finally
			{
				this.printDocument.PrintPage -= progress;
				// A new delegate for the same target and method compares equal to the one added
				// earlier, so this removes it.
				this.printDocument.PrintPage -= new PrintPageEventHandler(this.pagePrinter.OnPrintPage);
				overlay.VisibleChanged -= closed;
				settings.PaperSize = paper;
				settings.Landscape = landscape;
				this.pagePrinter.Finish();
				overlay.Visible = false;
				this.printing = false;
			}
			// DocumentPrinted is raised only when Print returns without an exception.
			viewer.RaiseDocumentPrinted(new DocumentPrintedEventArgs(document));
		}

		// subset
		private void OnSubsetChanged(object sender, EventArgs e) { this.UpdatePages(false); }
		// collate
		private void OnCollateCheckedChanged(object sender, EventArgs e) { this.printDocument.PrinterSettings.Collate = this.collateCheckBox.Checked; }
		// print annotations
		private void OnPrintAnnotationCheckedChanged(object sender, EventArgs e)
		{
			// pagePrinter is null until the first Prepare, so the box can change earlier without
			// affecting printing; Prepare then passes the box's state to the new PagePrinter.
			if (this.pagePrinter != null)
				this.pagePrinter.RenderAnnotations = this.printAnnotationCheckBox.Checked;
			this.ShowPreview();
		}
		// printer properties
		private void OnPropertiesClick(object sender, EventArgs e)
		{
			if (OnWindows)
			{
				this.EditPrinterProperties();
				return;
			}
			using (PageSetupDialog dialog = new PageSetupDialog())
			{
				dialog.Document = this.printDocument;
				dialog.AllowMargins = false;
				if (dialog.ShowDialog(this) != DialogResult.OK)
					return;
			}
			// Outside Auto, the buttons follow the chosen orientation. Checking one fires
			// OrientationChanged, which writes Landscape back to the document settings and
			// redraws.
			if (!this.autoOrientationRadioButton.Checked)
			{
				this.landscapeRadioButton.Checked = this.printDocument.DefaultPageSettings.Landscape;
				this.portraitRadioButton.Checked = !this.printDocument.DefaultPageSettings.Landscape;
			}
			this.ShowPreview();
		}
		// printer name
		private void OnPrinterNameChanged(object sender, EventArgs e)
		{
			string name = this.printerNameComboBox.Text;
			// LoadPrinters sets Text to the current printer, which raises this handler; the name
			// check turns that call into a no-op.
			if (name.Length == 0 || name == this.printDocument.PrinterSettings.PrinterName)
				return;
			this.printDocument.PrinterSettings.PrinterName = name;
			this.collateCheckBox.Checked = this.CollateSet();
			this.printDocument.DefaultPageSettings.Landscape = this.landscapeRadioButton.Checked;
			this.ShowPreview();
		}
		// copies
		private void OnCopiesChanged(object sender, EventArgs e) { this.printDocument.PrinterSettings.Copies = (short)this.copiesUpDown.Value; }
		// a click beside the fields takes the focus from the text boxes (their Leave checks them)
		private void OnBackgroundClick(object sender, EventArgs e)
		{
			// Moving the focus to OK raises Leave on the focused box, so its check or page jump
			// runs.
			if (this.pagesTextBox.Focused || this.pageNumberTextBox.Focused)
				this.ActiveControl = this.okButton;
		}
		// all pages, current page, pages, current view
		private void OnAllPagesCheckedChanged(object sender, EventArgs e) { this.RangeChanged(sender); }
		private void OnCurrentPageCheckedChanged(object sender, EventArgs e) { this.RangeChanged(sender); }
		private void OnPagesCheckedChanged(object sender, EventArgs e) { this.RangeChanged(sender); }
		private void OnCurrentViewCheckedChanged(object sender, EventArgs e) { this.RangeChanged(sender); }

		private void RangeChanged(object sender)
		{
			// Each switch raises CheckedChanged twice, once for the button being cleared and once
			// for the one being checked; only the checked one is acted on.
			if (!((RadioButton)sender).Checked)
				return;
			this.rangeButton = (RadioButton)sender;
			this.UpdatePages(false);
		}
		// page list box: entering it picks "Pages"
		private void OnPagesTextEnter(object sender, EventArgs e) { this.pagesRadioButton.Checked = true; }
		// page list box left: a wrong list is told (OK then prints nothing)
		private void OnPagesTextLeave(object sender, EventArgs e)
		{
			if (this.pagesRadioButton.Checked && this.ParsePages(this.pagesTextBox.Text) == null)
				MessageBox.Show(this, "Enter page numbers and/or page ranges between 1 and " + this.pageTotal + ", for example 1-3, 5.", "Print", MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}
		// page list typed
		private void OnPagesTextChanged(object sender, EventArgs e)
		{
			if (this.pagesRadioButton.Checked)
				this.UpdatePages(false);
		}
		// preview page box left
		private void OnPageNumberLeave(object sender, EventArgs e)
		{
			int number;
			// Text that is not a number, such as an empty box, only redraws, so the box shows the
			// current position again.
			if (int.TryParse(this.pageNumberTextBox.Text, out number))
				this.GoToPreviewPage(number - 1);
			else
				this.ShowPreview();
		}
		// preview page box text: the count label follows it
		private void OnPageNumberTextChanged(object sender, EventArgs e) { this.previewPageNumberLabel.Left = this.pageNumberTextBox.Right; }
		// first, previous, next, last preview page
		private void OnFirstPageClick(object sender, EventArgs e) { this.GoToPreviewPage(0); }
		private void OnPreviousPageClick(object sender, EventArgs e) { this.GoToPreviewPage(this.pageIndex - 1); }
		private void OnNextPageClick(object sender, EventArgs e) { this.GoToPreviewPage(this.pageIndex + 1); }
		private void OnLastPageClick(object sender, EventArgs e) { this.GoToPreviewPage(this.printPages.Count - 1); }
		// fit, actual size, shrink oversized
		private void OnFitCheckedChanged(object sender, EventArgs e) { this.SizeModeChanged(sender); }
		private void OnActualSizeCheckedChanged(object sender, EventArgs e) { this.SizeModeChanged(sender); }
		private void OnShrinkCheckedChanged(object sender, EventArgs e) { this.SizeModeChanged(sender); }

		private void SizeModeChanged(object sender)
		{
			if (!((RadioButton)sender).Checked || this.pagePrinter == null)
				return;
			this.pagePrinter.ShrinkOversized = sender != this.actualSizeRadioButton;
			this.pagePrinter.ExpandUndersized = sender == this.fitRadioButton;
			this.ShowPreview();
		}
		// auto, landscape, portrait
		private void OnAutoOrientationCheckedChanged(object sender, EventArgs e) { this.OrientationChanged(sender); }
		private void OnLandscapeCheckedChanged(object sender, EventArgs e) { this.OrientationChanged(sender); }
		private void OnPortraitCheckedChanged(object sender, EventArgs e) { this.OrientationChanged(sender); }

		private void OrientationChanged(object sender)
		{
			if (!((RadioButton)sender).Checked || this.pagePrinter == null)
				return;
			// Auto clears Landscape on the document's page settings and turns AutoRotate on.
			// Landscape and Portrait set the paper orientation and turn AutoRotate off.
			this.printDocument.DefaultPageSettings.Landscape = sender == this.landscapeRadioButton;
			this.pagePrinter.AutoRotate = sender == this.autoOrientationRadioButton;
			this.ShowPreview();
		}
		// OK: the dialog closes only with pages to print (PdfViewer.Print then calls PrintPages)
		private void OnOkClick(object sender, EventArgs e)
		{
			// The list is rebuilt from the controls as they are at the click. The OK button's
			// DialogResult closes the form after Click unless it is reset to None, as below.
			this.printPages = this.BuildPages();
			if (this.printPages.Count > 0)
				return;
			this.DialogResult = DialogResult.None;
			MessageBox.Show(this, "There are no pages to print in the chosen range.", "Print", MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}
		// load
		private void OnDialogLoad(object sender, EventArgs e)
		{
			// Printers are listed before Prepare runs, and dialogFlag is set so that later
			// showings run Prepare from OnVisibleChanged.
			this.LoadPrinters();
			this.dialogFlag = true;
			this.Prepare();
		}
		// preview page box: digits only, Enter goes to the page
		private void OnPageNumberKeyPress(object sender, KeyPressEventArgs e)
		{
			// Enter jumps to the typed page and is marked handled. Digits and control keys such as
			// Backspace pass through, and any other character is dropped.
			if (e.KeyChar == '\r')
			{
				this.OnPageNumberLeave(sender, e);
				e.Handled = true;
			}
			else if (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar))
				e.Handled = true;
		}
		// reverse pages on / off
		private void OnReversePagesChecked(bool keepPage) { this.UpdatePages(keepPage); }
		private void OnReversePagesUnchecked(bool keepPage) { this.UpdatePages(keepPage); }
	}

namespace ceTe.BelleTor.Viewer
{
	using System;

	using System.Windows.Forms;
	using System.Drawing.Printing;

	/// <summary>
	/// This class provides properties that provide information about the ContextMenuShowing event of the PdfViewer class.
	/// </summary>
	public class ContextMenuShowingEventArgs : EventArgs
	{
		/// <summary>
		/// Specifies whether to cancel the showing of an context menu.
		/// </summary>
		public bool Cancel
		{
			get
			{
				return _Cancel;
			}

			set
			{
				this._Cancel = value;
			}
		}

		/// <summary>
		/// Gets the assigned context menu.
		/// </summary>
		public ContextMenuStrip AssignedContextMenu
		{
			get
			{
				return _ContextMenu;
			}
			set
			{
				_ContextMenu = value;
			}
		}

		/// <summary>
		/// Gets the type of context menu calling context menu showing.
		/// </summary>
		public ContextType MenuContextType
		{
			get
			{
				return this._MenuStripType;
			}
		}

		internal ContextMenuShowingEventArgs(bool cancel, ContextType type, ContextMenuStrip contextMenu)
		{
			_Cancel = cancel;
			_MenuStripType = type;
			_ContextMenu = contextMenu;
		}
		
		private bool _Cancel;
		private ContextMenuStrip _ContextMenu;
		private ContextType _MenuStripType;

	}
	/// <summary>
	/// This class provides properties that provide information about the DocumentPrinting event of the PdfViewer class.
	/// </summary>
	public class DocumentPrintingEventArgs : EventArgs
	{

		/// <summary>
		/// Gets the Document being printed.
		/// </summary>
		public PdfDocument Document
		{
			get
			{
				return this._Document;
			}
		}
		/// <summary>
		/// Gets the name of the printer the Document is being printed to.
		/// </summary>
		public string PrinterName
		{
			get
			{
				return _PrinterName;
			}
		}
		/// <summary>
		/// Specifies whether to cancel the printing of the Document.
		/// </summary>
		public bool CancelPrinting
		{
			get
			{
				return this._Cancel;
			}
			set
			{
				this._Cancel = value;
			}
		}

		internal DocumentPrintingEventArgs(PdfDocument document, string printerName)
		{
			this._Document = document;
			this._PrinterName = printerName;
		}

		private PdfDocument _Document;
		private string _PrinterName;
		private bool _Cancel;

	}
	/// <summary>
	/// This class provides properties that provide information about the DialogShowing event of the PdfViewer class.
	/// </summary>
	public class DialogShowingEventArgs : EventArgs
	{

		/// <summary>
		/// Gets the type of dialog to be displayed.
		/// </summary>
		public DialogType DisplayingDialogType
		{
			get
			{
				return this._DialogType;
			}
		}
		/// <summary>
		/// Specifies whether to cancel the showing of the dialog.
		/// </summary>
		public bool Cancel
		{
			get
			{
				return this._Cancel;
			}
			set
			{
				this._Cancel = value;
			}
		}

		internal DialogShowingEventArgs(DialogType dialogType)
		{
			this._DialogType = dialogType;
			this._Cancel = false;
		}
		
		private DialogType _DialogType;
		private bool _Cancel;

	}
}

/*
 * Declares the argument type that carries an exception, and part of the public navigation panel
 * control. The panel records which pane is visible (Bookmark, PageThumbnail or None) in a
 * read-only property. ProcessThumbnailsEvent updates that property before delegating to the
 * matching handler. The panel also exposes its button bar and pane view to internal callers. Its
 * mouse move and leave handlers are raised again as internal events, with any exception passed to
 * the viewer's RaiseExceptionOccurred, and disposal releases the panel's parts before base
 * cleanup.
 */
using System;

namespace ceTe.BelleTor.Viewer
{
	#region Delegates
	#endregion
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Drawing.Drawing2D;
	using System.Runtime.InteropServices;
	using System.Resources;

	#region Event Arguments Classes
	/// <summary>
	/// Read-only wrapper for one exception; the internal constructor means only this assembly can
	/// create instances.
	/// </summary>
	public class ExceptionOccurredEventArgs:System.EventArgs
	{
        /// <summary>
        /// This property is used to catch and handle the exceptions raised from the BelleTor viewer.
        /// </summary>
		private Exception _Exception;

		public Exception Exception
		{
			get
			{
				return _Exception;
			}
		}

		internal ExceptionOccurredEventArgs(Exception Exception)
		{
			_Exception = Exception;
		}
	}
	#endregion
	//********************************
	#region PdfNavigationPanel
	//********************************
	/// <summary>
	/// Represents the PDF Viewer's Navigation Panel.
	/// </summary>
	[ToolboxItem(true)]
	[DisplayName("PdfNavigation Panel for BelleTor Viewer for .NET 3.5")]
	[Description("PdfNavigation Panel for PDF Viewer for WinForms(Managed).")]
	[ToolboxBitmap(typeof(ceTe.BelleTor.Viewer.PdfNavigationPanel), "NavigationPanel.bmp")]
	public partial class PdfNavigationPanel:System.Windows.Forms.UserControl
	{
		#region Private variable declarations
		private bool boolIs_Initialized;
		private PdfViewer oPdfViewer;

		private bool _ShowNavigationIconsOnExpand;
		private bool _ShowShrinkIcon;
		private NavigationPane _VisibleNavigationPane;

		//This variable represents the mouse pointer's Y co-ordinate while the LeftResizeButton
		//is held down.
		private int MouseDownPositionY;
		
		private ResourceManager rmResourceManager;

        #endregion

        #region Image Resources

        #endregion

        #region New Nav Panel declarations

        private NavigationButtonBar oButtonPanel;
		private NavigationPaneView oShowPanel;

		/// <summary>
		/// Backing field read and written through the _Visible property.
		/// </summary>
		private bool boolIs_Resizing;
		private bool boolIs_Expanded;
		#endregion
        #region NavigationPanel Constructor
        /// <summary>
        /// If InitializeComponent throws, the finally block disposes the partly built panel before
        /// the exception propagates.
        /// </summary>
        public PdfNavigationPanel()
		{
			bool initialized = false;
			try
			{
				//Call the InitializeComponent method
				InitializeComponent();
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
        #endregion
        [Description("Gets or sets the Navigation Icons on expand."),DefaultValue(true), Browsable(true)]
		public bool ShowNavigationIconsOnExpand
		{		
			get
			{
				return _ShowNavigationIconsOnExpand;
			}
			// Each assignment re-evaluates the button bar's visibility through
			// pvtProcessButtonPanelVisibility, even when the value is unchanged.
			set
			{
				_ShowNavigationIconsOnExpand = value;
				this.pvtProcessButtonPanelVisibility();
			}
		}

		[Description("Gets or sets the ShrinkIcon."),DefaultValue(true), Browsable(true)]
		public bool ShowShrinkIcon
		{
			get
			{
				return _ShowShrinkIcon;
			}
		}

		[Description("Gets or sets the VisibleNavigationPane.")]
		[Browsable(false)]
		public NavigationPane VisibleNavigationPane
		{
			// Written by ProcessThumbnailsEvent; NavigationButtonBar reads it to choose its button
			// images and layout flags.
			get
			{
				return _VisibleNavigationPane;
			}
		}


		#region Events
		internal event MouseEventHandler NavigationPanelMouseMoved;

		/// <summary>
		/// Checks the event field and then invokes it directly; with no subscribers nothing
		/// happens.
		/// </summary>
		protected void RaiseNavigationPanelMouseMoved(object sender,System.Windows.Forms.MouseEventArgs e)
		{
			if (NavigationPanelMouseMoved != null)
			{
				NavigationPanelMouseMoved(sender,e);
			}
		}

		internal event EventHandler NavigationPanelMouseLeaved;

		protected void RaiseNavigationPanelMouseLeaved(object sender,System.EventArgs e)
		{
			if (NavigationPanelMouseLeaved != null)
			{
				NavigationPanelMouseLeaved(sender,e);
			}
		}

		#endregion

		#region New Nav Panel properties
		/// <summary>
		/// The getter returns the stored flag rather than Control.Visible, so it can differ from
		/// Visible if that is set another way; only this setter keeps the two in step.
		/// </summary>
		internal bool _Visible
		{
			get
			{
				return boolIs_Resizing;
			}
			set
			{
				boolIs_Resizing = value;
				this.Visible = value ;
			}
		}

		/// <summary>
		/// Plain pass-through to the field, letting internal callers set and read the recorded
		/// position.
		/// </summary>
		internal int _MouseDownPositionY
		{
			get
			{
				return MouseDownPositionY;
			}
			set
			{
				MouseDownPositionY = value;
			}
		}

		internal NavigationButtonBar _ButtonPanel
		{
			get
			{
				return oButtonPanel;
			}
		}

		internal NavigationPaneView _ShowPanel
		{
			get
			{
				return oShowPanel;
			}
		}


		#endregion



		#region Public Methods
      
		/// <summary>
		/// The signature matches EventHandler, so it can be subscribed directly to an event; sender
		/// and e are ignored.
		/// </summary>
		internal void ReloadNavigation(object sender, System.EventArgs e)
		{
			ShowDocumentPane();
		}

		/// <summary>
		/// _VisibleNavigationPane is set before each delegate call, so any code that reads
		/// VisibleNavigationPane during that call sees the new pane. Any value other than Bookmark
		/// or PageThumbnail is treated as None.
		/// </summary>
		private void ProcessThumbnailsEvent(bool _ShowPanel, NavigationPane ToCheckNavigationPane, bool NavPanelVisible, bool IsItThumbnail)
		{
			switch (ToCheckNavigationPane)
			{
				case NavigationPane.Bookmark :
					//Process the bookmark event....Show the bookmarks
					_VisibleNavigationPane = NavigationPane.Bookmark;
					ProcessBookmarkEvent(_ShowPanel, NavPanelVisible, IsItThumbnail);
					break;
				case NavigationPane.PageThumbnail :
					//Set the _VisibleNavigation
					_VisibleNavigationPane = NavigationPane.PageThumbnail;
					//Process the thumbnails event....Show the thumbnails
					ProcessTheThumbnails(_ShowPanel, NavPanelVisible, IsItThumbnail);
					break;
				default:
					//Set the _VisibleNavigation
					_VisibleNavigationPane = NavigationPane.None;
					ProcessDefault(_ShowPanel,NavPanelVisible,IsItThumbnail);
					break;
			}
		}
		#region Event Handling

		/// <summary>
		/// Gray matches the disabled background that NavigationButtonBar starts with.
		/// </summary>
		private void OnNavigationPanelLoad(object sender, System.EventArgs e)
		{
			this.BackColor = System.Drawing.Color.Gray;
		}

		private void OnMouseWheelLeft(object sender, EventArgs e)
		{
			NavigationButtonClickHandler();
		}
		
		private void OnNavigationPanelMouseLeave(object sender, System.EventArgs e)
		{
			try
			{
				// Raised again with the panel as the sender. Subscriber exceptions go to the
				// viewer, or are dropped if no viewer is set.
				this.RaiseNavigationPanelMouseLeaved(this,e);					
			}
			catch(Exception ex)
			{
				PdfViewer oViewer = this.oPdfViewer;
				if (oViewer != null)
				{
					oViewer.RaiseExceptionOccurred(ex);
				}
			}
		}

		private void OnNavigationPanelMouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			try
			{
				this.RaiseNavigationPanelMouseMoved(this,e);					
			}
			catch(Exception ex)
			{
				PdfViewer oViewer = this.oPdfViewer;
				if (oViewer != null)
				{
					oViewer.RaiseExceptionOccurred(ex);
				}
			}
		}
		#endregion

		/// <summary>
		/// DisposeNavigationPanel runs first, and the finally block still runs base disposal if it
		/// throws; the finalizer path goes straight to base.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					DisposeNavigationPanel();
				}
				finally
				{
					base.Dispose(disposing);
				}
				return;
			}
			base.Dispose(disposing);
		}
		#endregion
	
		}

	#endregion
}

/*
 * Navigation controls for the viewer: a thumbnail grid, outline items, the panel that holds them
 * and a scroll host that shifts that panel sideways. In the thumbnail grid, scroll and key
 * handlers only set _ScrollPosition and raise _ReloadRequested. A background loop polls that flag,
 * works out the first visible page, renders missing thumbnails through RenderThumbnail and
 * invalidates. OnPaint then decodes each cached MemoryStream into a _Columns-wide grid. These
 * fields are plain fields shared by the UI and loader threads. Disposal stops the loader by
 * clearing _Running and joining it. Handler exceptions go to the viewer's RaiseExceptionOccurred.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Printing;
using System.IO;
using System.Threading;


/// <summary>
/// Provides information about BelleTorViewer's thumbnail control
/// </summary>
internal partial class ThumbnailControl : UserControl
{
	private ceTe.BelleTor.Viewer.PdfViewer _Viewer;
	
	private ViewerCanvas _Canvas;
	private System.ComponentModel.Container _Components;

	private System.Windows.Forms.VScrollBar _VScrollBar;
	private System.Windows.Forms.HScrollBar _HScrollBar;

	/// <summary>
	/// Cell size. Height is also the row pitch in scroll units, so row = scroll / Height.
	/// </summary>
	private System.Drawing.Size _ThumbnailSize;
	/// <summary>
	/// One slot per page, null until the loader renders it. OnPaint skips null slots.
	/// </summary>
	private System.IO.MemoryStream[] _Thumbnails;
	private System.Threading.Thread _LoaderThread;
	/// <summary>
	/// Cleared to stop both loops in LoadThumbnails.
	/// </summary>
	private bool _Running;
	/// <summary>
	/// Set by UI handlers and cleared by the loader at the start of each pass.
	/// </summary>
	private bool _ReloadRequested;

	/// <summary>
	/// Set by the loader as (scroll / Height) × Columns. With Height 150, scroll 320 and 2 columns,
	/// row 2 gives index 4.
	/// </summary>
	private int _FirstVisible;
	private int _Columns;
	private int _Rows;
	/// <summary>
	/// Desired vertical offset. OnPaint copies it into the scroll bar, so the bar follows this
	/// value.
	/// </summary>
	private int _ScrollPosition;
	/// <summary>
	/// The last cell index visited by the latest paint, including empty cells past the page count.
	/// </summary>
	private int _LastVisible;
	/// <summary>
	/// True when the last painted row runs past the bottom edge above the horizontal bar.
	/// </summary>
	private bool _Clipped;
	private int _AvailableWidth;
	private int _SelectedIndex;
	private bool _Shown;
	private int _HorizontalOffset;

	internal System.Windows.Forms.VScrollBar VerticalScrollBar
	{
		get
		{
			return _VScrollBar;
		}
	}

	internal bool Shown
	{
		get
		{
			return _Shown;
		}
		set
		{
			_Shown = value; this.Visible = value;
		}
	}

	private void ReleaseResources()
	{
		if (_Viewer != null)
		{
			_Viewer.PageNavigated -= this.OnPageNavigated;
			_VScrollBar.Scroll -= new ScrollEventHandler(this.OnVerticalScroll);
			_HScrollBar.Scroll -= new ScrollEventHandler(this.OnHorizontalScroll);

		}
		Thread th = _LoaderThread;
		if (th != null)
		{
			_Running = false;
			// Join blocks the caller until the loader sees _Running false, within one 50 ms sleep
			// or after its current render.
			th.Join();
		}
		if (_Components != null)
		{
			_Components.Dispose();
		}

	}

	private void ResetState()
	{
	}
	
		/// <summary>
		/// This method renders and indicates the selected section on thumbnails control.
		/// </summary>
	protected override void OnPaint(PaintEventArgs e)
	{
		try
		{
			base.OnPaint(e); 
	
			int cellX = 0, cellY = 0, n=0;

			System.Drawing.Image image;

			int x,y,insetX, insetY,imageX, imageY, i ,marginX;

			x = this._FirstVisible;
			// Pushes the stored position into the bar, because ScrollTo and the handlers change
			// only _ScrollPosition.
			if ((_VScrollBar.Value != this._ScrollPosition))
			{
				_VScrollBar.Value = this._ScrollPosition;
			}

			insetX =0;
			insetY = 0;
			StringFormat format = new StringFormat();
			format.Alignment = StringAlignment.Center;
			Color selectionColor;
			Font font = this.Font;
			cellX = 0;
			cellY = 0;
			i = x;
			imageX = 0;
			imageY = 0;
			// Centres the columns. Width 300, cells 120 and 2 columns give (300 - 240) / 2 = 30. A
			// margin of -2 or less is reset to 0.
			marginX = (this._AvailableWidth - (this._ThumbnailSize.Width)*this._Columns)/2;
			
			if(marginX < -1)
				marginX = 0;

			Rectangle bounds = this.ClientRectangle;
			// When one thumbnail is wider than the client, the horizontal scroll offset replaces
			// the centring.
			if(this._ThumbnailSize.Width > bounds.Width)
			{
				marginX = - this._HorizontalOffset;
			}

			// Top of the row holding index i, relative to the scroll. Index 4 with 2 columns,
			// Height 150 and scroll 320 gives 300 - 320 = -20, a partly hidden top row.
			cellY = this._ThumbnailSize.Height*(i / this._Columns) - _VScrollBar.Value;

			this._Clipped = false;
			// Rows+1 rows, so a partly visible bottom row is drawn too. This matches the loader's
			// count.
			for (y = 0; y < this._Rows+1; y++)
			{
				cellX = marginX;
				for (x = 0; x < this._Columns; x++)
				{
					if (i >=0)
					{
						if (i < _Thumbnails.Length && _Thumbnails[i] != null)
						{	
							// Each paint decodes the stream again, and the image is disposed after
							// drawing.
							image = System.Drawing.Image.FromStream(_Thumbnails[i]);
							// Centred horizontally and aligned to the bottom, then lifted 20 px to
							// leave room for the page-number label.
							insetX = this._ThumbnailSize.Width - image.Width;
							insetX = insetX/2;
							insetY = this._ThumbnailSize.Height - image.Height;
						
							imageX = cellX + insetX;
							e.Graphics.DrawImageUnscaled(image,imageX,cellY + insetY - 20);
						
							// Draws the 1-based page number centred under the image.
							e.Graphics.DrawString((i+1).ToString(),font,Brushes.Black,image.Width*0.5f + imageX,_ThumbnailSize.Height + cellY - 20,format);
							
							//Draw selection
							if(this._SelectedIndex == i)
							{
								// Translucent blue (alpha 50) over the whole cell marks the
								// selection.
								selectionColor = Color.FromArgb(50,0,0,255);
								using (SolidBrush brush = new SolidBrush(selectionColor))
								{
									e.Graphics.FillRectangle(brush,cellX, cellY,this._ThumbnailSize.Width, this._ThumbnailSize.Height);
								}
								e.Graphics.DrawRectangle(Pens.Black,cellX, cellY,this._ThumbnailSize.Width, this._ThumbnailSize.Height);
							}
							
							image.Dispose();
						}
					}
					i++;
					cellX =  this._ThumbnailSize.Width + cellX;
				}
				cellY =  this._ThumbnailSize.Height + cellY;
				// Stops once the next row would start at or below the area above the horizontal
				// bar. _Clipped is set only when the last row overshoots, not when it ends exactly
				// on the edge.
				if (cellY >= this.ClientRectangle.Height - _HScrollBar.Height) 
				{  
					if (cellY > this.ClientRectangle.Height - _HScrollBar.Height)
					{
						this._Clipped = true;
					}
					break;
				}

			}
			// i has already moved one past the last visited cell.
			this._LastVisible = i - 1;
			format.Dispose();
		}
		catch(Exception)
		{
		}
	}

	/// <summary>
	/// This General Member overrides the Windows Forms IsInputKey member function. This function returns true for keys that BelleTorViewer uses.
	/// </summary>
	protected override bool IsInputKey(Keys keyData)
	{
		// Returning true makes arrows and Shift+arrows reach OnKeyDown instead of moving focus.
		if (keyData == Keys.Left || keyData == Keys.Right || keyData == Keys.Up || keyData == Keys.Down)
		{
			return true;
		}
		if (keyData == (Keys.Shift | Keys.Left) || keyData == (Keys.Shift | Keys.Right) || keyData == (Keys.Shift | Keys.Up) || keyData == (Keys.Shift | Keys.Down))
		{
			return true;
		}

		return base.IsInputKey(keyData);
	}

	/// <summary>
	/// This function overrides the Windows Forms OnKeyDown member function.
	/// </summary>
	protected override void OnKeyDown(KeyEventArgs e)
	{
		HandleKey(e);
	}

	/// <summary>
	/// Builds the two docked scroll bars and hooks the scroll and size events. The vertical bar's
	/// LargeChange of 50 also sets ScrollTo's upper limit.
	/// </summary>
	private void InitializeComponent()
	{
		this.BackColor = Color.FromArgb(240,240,255);
		_VScrollBar = new System.Windows.Forms.VScrollBar();
		_HScrollBar = new System.Windows.Forms.HScrollBar();
		this.SuspendLayout();

		// vScrollBar1
		this._VScrollBar.Dock = System.Windows.Forms.DockStyle.Right;
		this._VScrollBar.Location = new Point(181, 0);
		this._VScrollBar.Name = "vScrollBar1";
		this._VScrollBar.LargeChange = 50;
		this._VScrollBar.SmallChange = 10;
		this._VScrollBar.TabIndex = 0;
		this._VScrollBar.Scroll += new ScrollEventHandler(this.OnVerticalScroll);

		// hScrollBar1
		_HScrollBar.Dock = System.Windows.Forms.DockStyle.Bottom;
		this._HScrollBar.Location = new Point(55, 600);
		this._HScrollBar.Name = "hScrollBar1";
		this._HScrollBar.LargeChange = 50;
		this._HScrollBar.SmallChange = 10;
		this._HScrollBar.TabIndex = 0;
		this._HScrollBar.Scroll += new ScrollEventHandler(this.OnHorizontalScroll);

		this.AutoScaleDimensions = new SizeF(6, 13);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
		this.Controls.Add(_VScrollBar);
		this.Controls.Add(_HScrollBar);
		this.Name = "ThumbnailControl";
		this.Size = new Size(201, 289);
		this.SizeChanged += new System.EventHandler(this.HandleSizeChanged);
		this.ResumeLayout(false);
	}
	/// <summary>
	/// This method handles vertical scroll bar scroll event changing visible thumbnails.
	/// </summary>

	private void OnVerticalScroll(object sender, ScrollEventArgs e)
	{
		ceTe.BelleTor.Viewer.PdfViewer _pv = null;
		try
		{
			// Only records the change, and only while a loader thread exists. The repaint follows
			// from the loader's Invalidate.
			if (_LoaderThread != null && e.NewValue != this._ScrollPosition)
			{
				this._ScrollPosition = e.NewValue;
				_ReloadRequested = true;
			}
		}
		catch(Exception _Err)
		{ 
			_pv = _Viewer;
			if (_pv !=null)
				_pv.RaiseExceptionOccurred(_Err);
		}
	}

	/// <summary>
	/// This method handle horizontal scroll bar scroll event and moves thumbnails toc position.
	/// </summary>
	private void OnHorizontalScroll(object sender, ScrollEventArgs e)
	{
		ceTe.BelleTor.Viewer.PdfViewer _pv = null;
		try
		{
			this._HorizontalOffset = e.NewValue;
			// HandleSizeChanged is called with null EventArgs, so it must not read them.
			this.HandleSizeChanged(this, null);
		}
		catch(Exception _Err)
		{
			_pv = _Viewer;
			if (_pv !=null)
				_pv.RaiseExceptionOccurred(_Err);
		}
	}

	/// <summary>
	///  this method loads thumbnails surounding moved page while user is using vertical scroll bar.
	///  the thumbnails are created in non UI thread.
	/// </summary>
	private void LoadThumbnails()
	{
		// A pass that throws is dropped, not the thread: the loop below starts again and waits
		// for the next reload request.
		while(_Running)
		try
		{
			while(_Running)
			{
				if (!_ReloadRequested)
				{
					// Polls the flag every 50 ms instead of blocking on a signal.
					Thread.Sleep(50);
					continue;
				}
				// The flag is cleared before the work starts, so a request arriving mid-pass
				// breaks the loop below and starts a new pass.
				_ReloadRequested = false;
				int page, first;
				MemoryStream[] thumbnails;
				int count;	
				
				// Cells in Rows+1 rows. Rows 3 and Columns 2 give 8. A zero Height throws here,
				// and the outer loop restarts the pass.
				count = (this._Rows+1) * this._Columns;
				first = this._ScrollPosition / this._ThumbnailSize.Height;
				first = first * this._Columns;

				this._FirstVisible = first;

				page = first;

				for(; page < this._FirstVisible + count ;page++)
				{
					// The field is read again on each page, so a replaced array is picked up at
					// once.
					thumbnails = _Thumbnails;
					if (page < thumbnails.Length && thumbnails[page] == null)
					{
						this.RenderThumbnail(page);
					}
					if (this._ReloadRequested || !this._Running)
						break;
				}
				// Repaints only after a pass that no newer request interrupted.
				if (this._ReloadRequested == false)
				{
					this.Invalidate();
				}
			}
		}
		catch(Exception)
		{

		}
		finally
		{
		}
	}

	/// <summary>
	/// This method scrolls thumbnail window to current position 
	/// </summary>
	/// <param name="n">new value of the vertical scroll bar.</param>
	private void ScrollTo(int n)
	{
		if (n < 0)
		{
			n = 0;
		}
		int offset;
		
		// Caps at Maximum - LargeChange + 1, the highest value the bar can reach by user input.
		// Maximum 1000 gives 951.
		if (n > _VScrollBar.Maximum+(1-_VScrollBar.LargeChange))
		{
			offset = 1-_VScrollBar.LargeChange;
			n = _VScrollBar.Maximum+offset;
		}
		this._ScrollPosition = n;
	}

	/// <summary>
	/// This method moves the selection to the previous thumbnail.
	/// </summary>
	private void SelectPrevious()
	{
		int target;
		int current = this._SelectedIndex;
		// Does nothing at index 0.
		if (current > 0)
		{
			target = current - 1;
			this._SelectedIndex = target;
			int first = this._FirstVisible;
			// Both branches scroll the target's row to the top when the target falls in the first
			// visible row. With 3 columns, first 6 and target 7, 7 < 9 scrolls to Height × 2.
			if (target == first)
			{
				this.ScrollTo(this._ThumbnailSize.Height * (this._SelectedIndex/this._Columns));
				this._ReloadRequested = true;
			}
			else if (target < this._Columns+first)
			{
				this.ScrollTo(this._ThumbnailSize.Height * (this._SelectedIndex/this._Columns));
				this._ReloadRequested = true;
			}
			this.Invalidate();
		}
	}
	/// <summary>
	/// This method moves the selection one row up
	/// </summary>
	private void SelectPreviousRow()
	{
		int target;
		int first;
		int current;
		int columns;
		
		// When the selection lies below the visible rows, it is brought into view first. The
		// Rows×Columns terms cancel, leaving Height × (row of selection) - client height + bar
		// height.
		if (this._SelectedIndex > this._Columns*(_Rows) +this._FirstVisible)
		{
			Rectangle bounds = this.ClientRectangle;
			this.ScrollTo(this._ThumbnailSize.Height*(this._SelectedIndex/this._Columns - this._Rows *this._Columns) + this._ThumbnailSize.Height*this._Columns*this._Rows - bounds.Height + this._HScrollBar.Height);
			this._ReloadRequested = true;

		}
		current = this._SelectedIndex;
		if (current > 0)
		{
			columns = this._Columns;
			// Any index outside the first row moves up one row.
			if (current > columns - 1)
			{
				target = current - this._Columns;
				this._SelectedIndex = target;
				first = this._FirstVisible;
				if (target == first)
				{
					this.ScrollTo(this._ThumbnailSize.Height * (this._SelectedIndex/this._Columns));
					this._ReloadRequested = true;
				}
				else if (target < first)
				{
					this.ScrollTo(this._ThumbnailSize.Height * (this._SelectedIndex/this._Columns));
					this._ReloadRequested = true;
				}
				this.Invalidate();
				return;
			}
		}
		// An index inside the first row jumps to 0 and scrolls to the top.
		if (current > 0)
		{
			this._SelectedIndex = 0;
			{
				this.ScrollTo(this._ThumbnailSize.Height * (this._SelectedIndex/this._Columns) );
				this._ReloadRequested = true;
				this.Invalidate();
			}
		}
	}

	/// <summary>
	/// Handlers and the loader thread are released only on the disposing path. The base Dispose
	/// still runs if ReleaseResources throws.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			try
			{
				this.ReleaseResources();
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
} //ThumbnailControl

internal class BookmarkEventArgs : EventArgs
{
	internal BookmarkItem item;
	
	internal BookmarkItem Item
	{
		get
		{
			return item;
		}
		set
		{
			item = value;
		}
	}

	public BookmarkEventArgs()
	{
	}

}

/// <summary>
/// This class provides methods that allow using outline item like expand or collapse.
/// </summary>
internal partial class BookmarkItem : System.Windows.Forms.UserControl
{
	/// <summary>
	/// Backs the Selected event through explicit add and remove.
	/// </summary>
	private ChangeHandler _SelectedHandler;
	private System.ComponentModel.Container _Components;
	private System.Windows.Forms.Label _Label;
	private System.Windows.Forms.PictureBox _IconBox;
	private System.Windows.Forms.PictureBox _ToggleBox;
	private System.Windows.Forms.ToolTip _ToolTip;
	
	private BookmarkPanel _Panel;
	private ceTe.BelleTor.Viewer.Bookmark _Bookmark;

	int _Index;
	private System.Drawing.Image _Image1;
	private System.Drawing.Image _Image2;
	private System.Drawing.Image _Image3;
	private System.Drawing.Image _Image4;
	private System.Drawing.Image _Image5;
	private System.Drawing.Image _Image6;
	private System.Drawing.Color _ItemColor;
	private System.Drawing.Point _Position;
	private BookmarkItem _ParentItem;
	private BookmarkItem _PreviousItem;
	
	/// <summary>
	/// This function overrides the Windows Forms IsInputKey member function.
	/// </summary>
	protected override bool IsInputKey(Keys keyData)
	{
		if (keyData == Keys.Left || keyData == Keys.Right || keyData == Keys.Up || keyData == Keys.Down)
		{
			return true;
		}
		if (keyData == (Keys.Shift | Keys.Left) || keyData == (Keys.Shift | Keys.Right) || keyData == (Keys.Shift | Keys.Up) || keyData == (Keys.Shift | Keys.Down))
		{
			return true;
		}
		return base.IsInputKey(keyData);
	}

  
	/// <summary>
	/// This function overrides the Windows Forms OnKeyDown member function.
	/// </summary>
	protected override void OnKeyDown(KeyEventArgs e)
	{
		// Every item forwards keys to its panel, so navigation is handled in one place whichever
		// item has focus.
		_Panel.OnKeyDown(e);
	}

	internal string Caption
	{
		get
		{
			return this._Label.Text;
		}
		set
		{
			this._Label.Text = value;
		}
	}

	internal Point Position
	{
		get
		{
			return _Position;
		}
		set
		{
			_Position = value;
		}
	}

	internal BookmarkItem ParentItem
	{
		get
		{
			return _ParentItem;
		}
		set
		{
			_ParentItem = value;
		}
	}

	internal ceTe.BelleTor.Viewer.Bookmark Bookmark
	{
		get
		{
			return _Bookmark;
		}
		set
		{
			_Bookmark = value;
		}
	}
		
	[Description(""), Category("PDF Viewer"), Browsable(true)]
	internal event ChangeHandler Selected
	{
		add
		{
			_SelectedHandler = (ChangeHandler)System.Delegate.Combine(_SelectedHandler, value);
		}

		remove
		{
			// Removing a handler that was never added leaves the list unchanged.
			_SelectedHandler = (ChangeHandler)System.Delegate.Remove(_SelectedHandler, value);
		}
	}
	
	protected void OnSelected(object sender, BookmarkEventArgs e)
	{
		// The local copy keeps the null check and the call on the same delegate, even if a handler
		// is removed in between.
		ChangeHandler _OnFocus = _SelectedHandler;
		if (_OnFocus != null)
			_OnFocus(sender, e);
	}

	internal void ClearHighlight()
	{
		this._Label.BackColor = Color.White;
	}

	/// <summary>
	/// Unhooking with new delegate instances works because delegates compare equal by target and
	/// method.
	/// </summary>
	private void ReleaseResources()
	{
		if (_ToggleBox != null)
		{
			_ToggleBox.Click -= new EventHandler(this.OnToggleClick);
			_ToggleBox.MouseDown -= new MouseEventHandler(this.OnToggleMouseDown);
		}

		if (_Label != null)
		{
			_Label.MouseEnter -= new EventHandler(this.OnLabelMouseEnter);
			_Label.MouseLeave -= new EventHandler(this.OnLabelMouseLeave);
			_Label.Click -= new EventHandler(this.OnLabelClick);
			_Label.MouseDown -= new MouseEventHandler(this.OnLabelMouseDown);
		}
		if (_IconBox != null)
		{
			_IconBox.MouseDown -= new MouseEventHandler(this.OnIconMouseDown);
		}
		
		this.Paint -= new PaintEventHandler(this.OnItemPaint);
		this.MouseDown -= new MouseEventHandler(this.HandleMouseDown);
		this.KeyDown -= new KeyEventHandler(this.HandleKeyDown);
		
		if (_Components != null)
		{
			_Components.Dispose();
		}

	}
	private void OnItemPaint(object sender, PaintEventArgs e)
	{
		this.DrawItem(e.Graphics);
	}

	private void HandleKeyDown(object sender, KeyEventArgs e)
	{
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			try
			{
				this.ReleaseResources();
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

} //BookmarkItem

/// <summary>
/// This class provides horizontal scroll offset when tree is moving horizontally
/// </summary>
internal partial class NavigationScrollPanel : UserControl
{
	private BookmarkPanel _Panel;
	private System.Windows.Forms.HScrollBar _HScrollBar;
	
	private System.Windows.Forms.VScrollBar _VScrollBar;
	
	private ceTe.BelleTor.Viewer.PdfViewer _Viewer;
	private ceTe.BelleTor.Viewer.PdfNavigationPanel _NavigationPanel;
	private int _Offset;
	/// <summary>
	/// Static, so every instance reports the same 15.
	/// </summary>
	private static int _Spacing = 15;

	internal BookmarkPanel BookmarkPanel
	{
		get
		{
			return _Panel;
		}
	}

	internal NavigationScrollPanel(ceTe.BelleTor.Viewer.PdfViewer aPdfViewer, ceTe.BelleTor.Viewer.PdfNavigationPanel aNavigationPanel)
	{
		bool initialized = false;
		try
		{
			this._Viewer = aPdfViewer;
			this._NavigationPanel = aNavigationPanel;
			this.InitializeComponent();
			initialized = true;
		}
		finally {
			// Disposes the half-built control if InitializeComponent throws. The exception still
			// propagates.
			if (!initialized)
				base.Dispose(true);
		}
	}

	internal System.Windows.Forms.VScrollBar VerticalScrollBar
	{
		get
		{
			return _VScrollBar;
		}
	}
	internal System.Windows.Forms.HScrollBar HorizontalScrollBar
	{
		get
		{
			return _HScrollBar;
		}
	}
	internal int Spacing
	{
		get
		{
			return _Spacing;
		}
	}

	private void OnScrollBarResize(object sender, System.EventArgs e)
	{
	}
	/// <summary>
	/// This method sets horizontal scroll bar offset when tree moves horizontally.
	/// </summary>
	private void OnHorizontalScroll(object sender, ScrollEventArgs e)
	{
		ceTe.BelleTor.Viewer.PdfViewer _pv = null;
		try
		{
			int n = e.NewValue;
			this._Offset = n;
			// Moves the panel left by the scroll value: 40 places it at x = -40, and RefreshLayout
			// then updates it.
			System.Drawing.Point p = new System.Drawing.Point(-n, 0);
			_Panel.Location = p;
			
			_Panel.RefreshLayout();
		}
		catch(Exception _Err)
		{
			_pv = _Viewer;
			if (_pv !=null)
				_pv.RaiseExceptionOccurred(_Err);
		}
	}

} //NavigationScrollPanel

/// <summary>
/// this class represents outline tree container
/// </summary>
internal partial class BookmarkPanel : UserControl
{
	#region fields
	private ContentChangedHandler _ContentChanged;

	private int _ContentWidth;
	private int _ContentHeight;
	
	private System.ComponentModel.Container _Components;

	private int _ItemCount;
	
	private int _ItemHeight;
	
	private ceTe.BelleTor.Viewer.Bookmark[] _Bookmarks;
	private int _ScrollX;
	private int _ScrollY;
	private int _MaxWidth;
	private int _MaxHeight;
	private ceTe.BelleTor.Viewer.PdfNavigationPanel _NavigationPanel;
	private NavigationScrollPanel _ScrollPanel;
	private ViewerCanvas _Canvas;

	private ceTe.BelleTor.Viewer.PdfViewer _Viewer;

	private ceTe.BelleTor.Viewer.Bookmark _SelectedBookmark;
	private ceTe.BelleTor.Viewer.Bookmark _PreviousBookmark;
	private BookmarkItem _SelectedItem;
	private ceTe.BelleTor.Viewer.BookmarkList _BookmarkList;

	private System.Drawing.Pen _LinePen;

	/// <summary>
	/// Incremented once per OnScrolled call.
	/// </summary>
	private volatile int _ScrollCount;
	private bool _Shown;

	#endregion

	#region methods
	 
		/// <summary>
		/// This General 
		/// Member overrides the Windows Forms IsInputKey member function. This function returns true for the keys
		/// that uses while navigating beetween bookmarks
		/// </summary>
	protected override bool IsInputKey(Keys keyData)
	{
		if (keyData == Keys.Left || keyData == Keys.Right || keyData == Keys.Up || keyData == Keys.Down)
		{
			return true;
		}
		if (keyData == (Keys.Shift | Keys.Left) || keyData == (Keys.Shift | Keys.Right) || keyData == (Keys.Shift | Keys.Up) || keyData == (Keys.Shift | Keys.Down))
		{
			return true;
		}
		return base.IsInputKey(keyData);
	}

	internal void OnResized(object sender, System.EventArgs e)
	{
	}

	/// <summary>
	/// This method changes layout move
	/// </summary>
	internal void OnScrolled(object sender, ScrollEventArgs e)
	{
		ceTe.BelleTor.Viewer.PdfViewer _pv = null;
		int n;
		try
		{
			_ScrollCount = _ScrollCount+1;

			n = e.NewValue;
			// Scrolls first, then relayouts, so the layout sees the new offset.
			this.ScrollTo(n);

			this.RefreshLayout();
		}
		catch(Exception _Err)
		{
			_pv = _Viewer;
			if (_pv !=null)
				_pv.RaiseExceptionOccurred(_Err);
		}
	}
	/// <summary>
	/// This method sets focus to the bookmark control.
	/// </summary>
	internal void FocusOnClick(object sender, System.Windows.Forms.MouseEventArgs e)
	{
		ceTe.BelleTor.Viewer.PdfViewer _pv = null;
		try
		{
			// Taking focus on a click lets the arrow keys accepted by IsInputKey reach this panel.
			this.Focus();
		}
		catch(Exception _Err)
		{
			_pv = _Viewer;
			if (_pv !=null)
				_pv.RaiseExceptionOccurred(_Err);
		}
	}
	internal void OnItemMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
	{
	}

	/// <summary>
	/// This method sets focus to the bookmark control
	/// </summary>
	internal void FocusOnEnter(object sender, EventArgs e)
	{
		ceTe.BelleTor.Viewer.PdfViewer _pv = null;
		try
		{
			this.Focus();
		}
		catch(Exception _Err)
		{
			_pv = _Viewer;
			if (_pv !=null)
				_pv.RaiseExceptionOccurred(_Err);
		}
	}

	internal void OnItemLeave(object sender, EventArgs e)
	{
	}

	internal ceTe.BelleTor.Viewer.PdfViewer Viewer
	{
		get
		{
			return _Viewer;
		}
		set
		{
			_Viewer = value;
		}
	}

	internal int ItemCount
	{
		get
		{
			return _ItemCount;
		}
		set
		{
			_ItemCount = value;
		}
	}

	internal ceTe.BelleTor.Viewer.Bookmark SelectedBookmark
	{
		get
		{
			return _SelectedBookmark;
		}
		set
		{
			_SelectedBookmark = value;
		}
	}

	internal ceTe.BelleTor.Viewer.Bookmark[] Bookmarks
	{
		get
		{
			return _Bookmarks;
		}
		set
		{
			_Bookmarks = value;
		}
	}

	internal ceTe.BelleTor.Viewer.BookmarkList BookmarkList
	{
		get
		{
			return _BookmarkList;
		}
		set
		{
			_BookmarkList = value;
		}
	}

	internal System.Drawing.Pen LinePen
	{
		get
		{
			return _LinePen;
		}
		set
		{
			_LinePen = value;
		}
	}

	internal bool Shown
	{
		get
		{
			return _Shown;
		}
		set
		{
			_Shown = value;
			this.Visible = value;
		}
	}

	internal event ContentChangedHandler ContentChanged
	{
		add
		{
			_ContentChanged = (ContentChangedHandler)System.Delegate.Combine(_ContentChanged, value);
		}

		remove
		{
			_ContentChanged = (ContentChangedHandler)System.Delegate.Remove(_ContentChanged, value);
		}
	}

	protected void OnContentChanged(object sender, EventArgs e)
	{
		// The local copy keeps the null check and the call on the same delegate.
		ContentChangedHandler handler = _ContentChanged;
		if (handler != null)
			handler(sender, e);
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			try
			{
				this.ReleaseResources();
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

    #endregion

	internal delegate void ContentChangedHandler(object sender, EventArgs e);

} //BookmarkPanel

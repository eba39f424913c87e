/*
 * Maps viewport points to page characters and links, using the render worker's page cache and the
 * PDFium link calls, and draws search hits and the text selection over the rendered frame. HitTile
 * turns a viewport pixel into unrotated page points, and HitChar, UpdateSelection and
 * HandleLinkClick build on it. A selection runs BeginSelection, then UpdateSelection on each drag
 * step, then EndSelection, with its state in the shared selectionTracker. DrawOverlays calls
 * FillBoxes, which applies the rotation that HitTile undoes. Each page-cache GetPage here is
 * paired with Unlock in a finally block, and the native link calls run under Backend.Sync.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ceTe.BelleTor.Viewer;
using LinkClickedEventArgs = ceTe.BelleTor.Viewer.LinkClickedEventArgs;

/// <summary>Link entry points of the engine (page links, their destination or action).</summary>
internal static unsafe class PdfiumLinks
{
	/// <summary>
	/// Returns a link handle or null. x and y are page points with PDF's bottom-left origin, which
	/// is why HandleLinkClick flips y first.
	/// </summary>
	[DllImport("pdfium")] internal static extern void* FPDFLink_GetLinkAtPoint(void* page, double x, double y);
	[DllImport("pdfium")] internal static extern void* FPDFLink_GetDest(void* doc, void* link);
	[DllImport("pdfium")] internal static extern void* FPDFLink_GetAction(void* link);
}

/// <summary>
/// Text on the canvas: mapping viewport points to characters, the selection and search hits drawn
/// over the frame, copying, the context menu and link clicks.
/// </summary>
internal partial class ViewerCanvas
{
	/// <summary>
	/// Built on the first ShowContextMenu and reused after that.
	/// </summary>
	private ContextMenuStrip textMenu;

	/// <summary>The tile under a viewport point and the point in unrotated page points (top-left origin).</summary>
	internal PageLayout HitTile(Point location, out PointF pagePoint)
	{
		pagePoint = PointF.Empty;
		ViewLayout layout = this.Layout;
		if (layout == null)
			return null;
		foreach (PageLayout tile in layout.Tiles)
		{
			// Tiles are tried in order, and the first one that contains the point is used.
			if (!new Rectangle(tile.Origin, tile.Size).Contains(location))
				continue;
			// Pixels per page point are the zoom scale times device DPI over 72 points per inch;
			// for example, scale 1.5 at 96 DPI gives 2.
			float perPoint = tile.Scale * this.DeviceDpi / 72f;
			// Location is the offset of the visible part inside the rendered page, so adding it
			// gives a position on the whole rotated page. For example, pixel (110, 60) with Origin
			// (10, 20), Location (0, 40) and perPoint 2 gives (50, 40).
			float x = (location.X - tile.Origin.X + tile.Location.X) / perPoint;
			float y = (location.Y - tile.Origin.Y + tile.Location.Y) / perPoint;
			SizeF size = this.renderWorker.Document.GetPageSize(tile.PageNumber);
			// The low two bits of the orientation pick a quarter turn, and each case undoes it.
			// With case 1 and a page 600 high, the rotated point (50, 40) becomes (40, 550).
			switch ((int)layout.CurrentOrientation & 3)
			{
				case 1: pagePoint = new PointF(y, size.Height - x); break;
				case 2: pagePoint = new PointF(size.Width - x, size.Height - y); break;
				case 3: pagePoint = new PointF(size.Width - y, x); break;
				default: pagePoint = new PointF(x, y); break;
			}
			return tile;
		}
		return null;
	}

	/// <summary>The character index at a viewport point on page (-1 when none); near misses snap within tolerance.</summary>
	internal int HitChar(Point location, out int page, int tolerance)
	{
		PointF p;
		PageLayout tile = this.HitTile(location, out p);
		page = tile == null ? -1 : tile.PageNumber;
		if (tile == null)
			return -1;
		// Every GetPage must be matched by the Unlock in the finally block, even when HitTest
		// throws.
		PageTextHandle handle = this.renderWorker.Cache.GetPage(page);
		try
		{
			int index = -1;
			// index starts at -1, so a test that finds no character within tolerance in either
			// direction reports none.
			handle.HitTest(page, Point.Round(p), ref index, tolerance, tolerance);
			return index;
		}
		finally
		{
			this.renderWorker.Cache.Unlock(page);
		}
	}

	/// <summary>Starts a selection (TextSelecting first); false when the host cancels it.</summary>
	internal bool BeginSelection()
	{
		TextSelectingEventArgs args = new TextSelectingEventArgs();
		// The host sees TextSelecting before any state changes, so a cancel keeps the previous
		// selection.
		this.Viewer.RaiseTextSelecting(args);
		if (args.Cancel)
			return false;
		// A tracker tied to another worker, such as one from an earlier document, is replaced,
		// because its indices refer to that document's pages.
		if (this.selectionTracker == null || this.selectionTracker.Worker != this.renderWorker)
			this.selectionTracker = new SelectionTracker(this.renderWorker, this.viewerSettings);
		this.selectionTracker.Clear();
		this.selectionTracker.Selecting = true;
		this.Invalidate();
		return true;
	}

	/// <summary>Selects the characters between two viewport points (one page: the anchor's).</summary>
	internal void UpdateSelection(Point anchor, Point current)
	{
		SelectionTracker selection = this.selectionTracker;
		if (selection == null || !selection.Selecting)
			return;
		int page, endPage;
		// Both ends snap to a character within 12 points.
		int start = this.HitChar(anchor, out page, 12);
		int end = this.HitChar(current, out endPage, 12);
		if (page < 0 || start < 0)
			return;
		// When the pointer is on another page, the selection stays on the anchor's page. It runs
		// to the end (int.MaxValue) for a later page or to the start (0) for an earlier one. Over
		// a gap (endPage -1), or a spot with no character on the same page, the last selection
		// stays. For example, anchor page 3, index 10, pointer on page 5 gives Select(3, 10,
		// int.MaxValue).
		if (endPage != page || end < 0)
		{
			if (endPage == -1 || endPage == page)
				return;
			end = endPage > page ? int.MaxValue : 0;
		}
		selection.Select(page, start, end);
		this.Invalidate();
	}

	/// <summary>Ends the drag: TextSelected when text was selected.</summary>
	internal void EndSelection()
	{
		SelectionTracker selection = this.selectionTracker;
		if (selection == null || !selection.Selecting)
			return;
		// Selecting is cleared before the event is raised, so later UpdateSelection calls are
		// ignored and handlers see a finished selection.
		selection.Selecting = false;
		if (selection.HasSelection)
			this.Viewer.RaiseTextSelected(new TextSelectedEventArgs(selection));
	}

	/// <summary>The selection when it is on the open document and not empty, else null.</summary>
	private SelectionTracker ActiveSelection
	{
		get
		{
			SelectionTracker selection = this.selectionTracker;
			// The worker check drops a selection left over from a closed or replaced document.
			return selection != null && selection.HasSelection && selection.Worker == this.renderWorker && this.renderWorker != null ? selection : null;
		}
	}

	internal void CopySelection()
	{
		if (this.ActiveSelection != null)
			this.ActiveSelection.CopyToClipboard();
	}

	/// <summary>The canvas menu: Copy (with a selection) and Find; ContextMenuShowing may swap or cancel it.</summary>
	internal void ShowContextMenu(Point location)
	{
		if (this.textMenu == null)
		{
			this.textMenu = new ContextMenuStrip();
			// Items are named so that the Enabled update below, and host handlers, can find them
			// by key.
			this.textMenu.Items.Add(new ToolStripMenuItem("Copy", null, delegate { this.CopySelection(); }) { Name = "Copy" });
			this.textMenu.Items.Add(new ToolStripMenuItem("Find...", null, delegate { this.Viewer.ShowSearchBar(); }) { Name = "Find" });
		}
		bool selected = this.ActiveSelection != null;
		this.textMenu.Items["Copy"].Enabled = selected;
		// Handlers may cancel the menu or swap AssignedContextMenu. A null menu shows nothing.
		ContextMenuShowingEventArgs args = new ContextMenuShowingEventArgs(false, selected ? ContextType.TextSelected : ContextType.General, this.textMenu);
		this.Viewer.RaiseContextMenuShowing(args);
		if (!args.Cancel && args.AssignedContextMenu != null)
			args.AssignedContextMenu.Show(this, location);
	}

	/// <summary>Removes the search hits.</summary>
	internal void ClearHighlights()
	{
		// highLights maps each page number to the search hits on that page.
		this.highLights.Clear();
		if (this.highlightHolder != null)
			this.highlightHolder.Refresh();
		this.Invalidate();
	}

	internal HighlightHolder EnsureHighlighter()
	{
		if (this.highlightHolder == null)
			this.highlightHolder = new HighlightHolder();
		return this.highlightHolder;
	}

	/// <summary>Draws search hits (the current one stronger) and the selection over the frame.</summary>
	private void DrawOverlays(Graphics g)
	{
		ViewLayout layout = this.Layout;
		if (layout == null)
			return;
		int rotation = (int)layout.CurrentOrientation & 3;
		HighlightHolder holder = this.highlightHolder;
		using (Brush hitBrush = new SolidBrush(Color.FromArgb(90, 255, 230, 0)))
		using (Brush selectBrush = new SolidBrush(Color.FromArgb(80, 0, 90, 255)))
		{
			foreach (PageLayout tile in layout.Tiles)
			{
				List<SelectionTracker> hits;
				// ToArray makes a copy, so drawing works on a snapshot of the page's hits.
				if (this.highLights.TryGetValue(tile.PageNumber, out hits))
					foreach (SelectionTracker hit in hits.ToArray())
					{
						// The current hit is matched by page and start index and drawn with the
						// holder's own brush.
						bool current = holder != null && holder.IsCurrent(tile.PageNumber, hit.startIndex);
						this.FillBoxes(g, tile, hit, rotation, current ? holder.HighlightBrush : hitBrush);
					}
				// The selection is drawn after the hits so that it lies on top of them.
				SelectionTracker selection = this.ActiveSelection;
				if (selection != null && selection.SelectedPage == tile.PageNumber)
					this.FillBoxes(g, tile, selection, rotation, selectBrush);
			}
		}
	}

	private void FillBoxes(Graphics g, PageLayout tile, SelectionTracker item, int rotation, Brush brush)
	{
		float perPoint = tile.Scale * this.DeviceDpi / 72f;
		SizeF size = this.renderWorker.Document.GetPageSize(tile.PageNumber);
		// Clipping to the tile keeps boxes from spilling onto neighbouring pages or the gaps
		// between them. ResetClip undoes this after the loop.
		g.SetClip(new Rectangle(tile.Origin, tile.Size));
		foreach (RectangleF box in item.Boxes)
		{
			RectangleF r = box;
			// Boxes are in unrotated page points. Each case applies the quarter turn that HitTile
			// undoes, swapping width and height for 1 and 3. With case 1 and height 600, box (40,
			// 540, 10, 20) becomes (40, 40, 20, 10), which contains HitTile's rotated (50, 40).
			switch (rotation)
			{
				case 1: r = new RectangleF(size.Height - box.Bottom, box.Left, box.Height, box.Width); break;
				case 2: r = new RectangleF(size.Width - box.Right, size.Height - box.Bottom, box.Width, box.Height); break;
				case 3: r = new RectangleF(box.Top, size.Width - box.Right, box.Height, box.Width); break;
			}
			// This is the inverse of HitTile's mapping: scale to pixels, remove the tile's scroll
			// offset and add its screen origin.
			g.FillRectangle(brush, r.X * perPoint - tile.Location.X + tile.Origin.X, r.Y * perPoint - tile.Location.Y + tile.Origin.Y, r.Width * perPoint, r.Height * perPoint);
		}
		g.ResetClip();
	}

	/// <summary>
	/// A click on a link: LinkClick with the action (GoTo, URI, Launch, RemoteGoTo); unless the host
	/// cancels, go-to moves to the page, remote go-to opens the file, URI and launch start it.
	/// </summary>
	internal unsafe bool HandleLinkClick(Point location)
	{
		PointF p;
		PageLayout tile = this.HitTile(location, out p);
		if (tile == null)
			return false;
		ceTe.BelleTor.Viewer.Action action = null;
		PageTextHandle handle = this.renderWorker.Cache.GetPage(tile.PageNumber);
		try
		{
			// PageHeight minus y turns the top-left page point into PDF's bottom-left coordinates.
			action = this.GetLinkAction(handle.PageHandle, p.X, handle.PageHeight - p.Y);
		}
		finally
		{
			this.renderWorker.Cache.Unlock(tile.PageNumber);
		}
		// false tells the caller that no link was under the point.
		if (action == null)
			return false;
		LinkClickedEventArgs args = new LinkClickedEventArgs();
		args.Action = action;
		this.Viewer.RaiseLinkClick(args);
		// A cancelled click still returns true, because the point was on a link.
		if (args.Cancel)
			return true;
		// Errors from navigating, opening a file or starting a process are reported through
		// ExceptionOccurred instead of being thrown to the caller.
		try
		{
			if (action is GoToAction)
				this.GoToPage(((GoToAction)action).PageIndex, true);
			else if (action is RemoteGoToAction)
				this.Viewer.Open(this.ResolvePath(((RemoteGoToAction)action).FilePath));
			else if (action is URIAction)
				Process.Start(((URIAction)action).URIpath);
			else if (action is LaunchAction)
				Process.Start(this.ResolvePath(((LaunchAction)action).FilePath));
		}
		catch (Exception ex)
		{
			this.Viewer.RaiseExceptionOccurred(ex);
		}
		return true;
	}

	private string ResolvePath(string path)
	{
		PdfDocument document = this.Viewer.Document;
		// A relative path is resolved against the folder of the open document, so "b.pdf" next to
		// C:\docs\a.pdf becomes C:\docs\b.pdf. Empty paths, rooted paths, and any path when no
		// document is open are returned unchanged.
		if (string.IsNullOrEmpty(path) || Path.IsPathRooted(path) || document == null)
			return path;
		return Path.Combine(Path.GetDirectoryName(Path.GetFullPath(document.FilePath)), path);
	}

	private unsafe ceTe.BelleTor.Viewer.Action GetLinkAction(void* page, double x, double y)
	{
		void* doc = this.renderWorker.Document.DocumentHandle;
		void* link, dest, pdfAction;
		// Native PDFium calls are serialised on Backend.Sync, and each is held only for the calls
		// it makes.
		lock (Backend.Sync)
		{
			link = PdfiumLinks.FPDFLink_GetLinkAtPoint(page, x, y);
			if (link == null)
				return null;
			pdfAction = PdfiumLinks.FPDFLink_GetAction(link);
			// The destination is read only when the link has no action of its own.
			dest = pdfAction == null ? PdfiumLinks.FPDFLink_GetDest(doc, link) : null;
		}
		// A direct destination counts as go-to (1), and no action gives 0. Other codes come from
		// GetActionType; 2, 3 and 4 are handled below as remote go-to, URI and launch.
		int type = dest != null ? 1 : (pdfAction == null ? 0 : Backend.GetActionType(pdfAction));
		switch (type)
		{
			case 1:
				if (dest == null)
					dest = Backend.GetActionDest(doc, pdfAction);
				GoToAction goTo = new GoToAction();
				goTo.ActionType = ActionType.GoTo;
				goTo.Destination = dest;
				// A go-to without a destination goes to page index 0.
				goTo.PageIndex = dest == null ? 0 : Backend.GetPageNum(doc, dest);
				return goTo;
			case 2:
				RemoteGoToAction remote = new RemoteGoToAction();
				remote.ActionType = ActionType.RemoteGoTo;
				remote.FilePath = this.GetActionFilePath(pdfAction);
				return remote;
			case 3:
				URIAction uri = new URIAction();
				uri.ActionType = ActionType.URI;
				uint n;
				// The first call, with a null buffer, returns the byte count. The second call
				// fills the buffer.
				lock (Backend.Sync) n = (uint)Pdfium.FPDFAction_GetURIPath(doc, pdfAction, null, UIntPtr.Zero);
				// The array is at least one byte long, so the fixed pointer has storage.
				byte[] bytes = new byte[Math.Max(1, n)];
				fixed (byte* b = bytes)
					lock (Backend.Sync) Pdfium.FPDFAction_GetURIPath(doc, pdfAction, b, (UIntPtr)n);
				// The terminating NUL bytes are trimmed from the string.
				uri.URIpath = System.Text.Encoding.ASCII.GetString(bytes).TrimEnd('\0');
				return uri;
			case 4:
				LaunchAction launch = new LaunchAction();
				launch.ActionType = ActionType.Launch;
				launch.FilePath = this.GetActionFilePath(pdfAction);
				return launch;
		}
		// Any other code, including 0, gives an UnSupported action, and HandleLinkClick still
		// raises LinkClick for it.
		ceTe.BelleTor.Viewer.Action other = new ceTe.BelleTor.Viewer.Action();
		other.ActionType = ActionType.UnSupported;
		return other;
	}
}

/*
 * Paints a document view from a cached bitmap and holds the state around it: the active mouse
 * tool, a history of visited views, zoom presets and a background marquee thread. OnPaint copies
 * the frame bitmap to the screen under renderLock and signals waitForPaintEvent; RefreshAndWait
 * invalidates the control and then blocks on that event. The Activate methods swap the current
 * interaction tool and report the new cursor mode to the owning viewer. History lives in viewList,
 * with currentViewNode marking the entry now shown. Dispose stops the marquee thread and releases
 * the render worker, the toolbar renderer and the frame.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Diagnostics.CodeAnalysis;
using ceTe.BelleTor.Viewer;
using View = ceTe.BelleTor.Viewer.View;

internal partial class ViewerCanvas : Control
{
    private RangeEventArgs rangeArgs;
    private unsafe void* mapArefiveDat;
    private InteractionTool currentTool;
    private PanningTool panningTool;
    private MouseInteractionTool defaultTool;
    private ViewChangedEventArgs viewChangedArgs;
    private TextSelectTool textSelectTool;
    private MarqueeZoomTool marqueeZoomTool;
    private PdfViewer Viewer;
    /// <summary>
    /// DrawFrame and SignalDrawComplete set this event and RefreshAndWait waits on it. Because it
    /// is an AutoResetEvent, each Set releases one wait.
    /// </summary>
    private AutoResetEvent waitForPaintEvent;
    /// <summary>
    /// Counts the frames DrawFrame has copied to the screen.
    /// </summary>
    private int paintCount;
    /// <summary>
    /// Off-screen bitmap sized to the control in Initialize. DrawFrame copies it unscaled to the
    /// top-left corner, and ReflectanceBmp exposes it.
    /// </summary>
    private Bitmap frame;
    private Point marqueeEnd;
    private Point marqueeStart;
    /// <summary>
    /// Guards frame. DrawFrame holds it while copying, and RenderLock hands out the same object to
    /// other code.
    /// </summary>
    private object renderLock;
    private ProgressOverlay progressOverlay;
    private SelectionTracker selectionTracker;
    private HighlightHolder highlightHolder;
    private Thread marqueeThread;
    /// <summary>
    /// Set to true before the marquee thread starts, and cleared before DisposeResources joins that
    /// thread.
    /// </summary>
    private bool isWorking;
    private int mouseX;
    private int intVisualDocType;
    private int mouseY;
    /// <summary>
    /// Preset zoom percentages from 1 to 6400, filled by InitializeScales.
    /// </summary>
    private List<float> zoomLevels;
    private string convertedText;
    private int tempPageNo;
    private int intVisualDocHeight;
    private SearchToolBar searchToolBar;
    private bool startLoading;
    private bool startRender;
    private bool deleted;
    private bool isDisposing;
    private bool isSuspended;
    private bool isUpdating;
    private TimeSpan ts;
    /// <summary>
    /// Maps an int key to the selection trackers stored under it; HighLights exposes it.
    /// </summary>
    private Dictionary<int, List<SelectionTracker>> highLights;
    private View currentView;
    /// <summary>
    /// Visited views in order. Entries after currentViewNode form the forward part, which
    /// AddToHistory discards when a new view is added.
    /// </summary>
    private LinkedList<View> viewList;
    private LinkedListNode<View> currentViewNode;
    private View basePageView;
    private RenderWorker renderWorker;
    private ViewerSettings viewerSettings;

    /// <summary>
    /// Unhooks the context menu and the resize handler. It then releases owned resources in this
    /// order: the marquee thread, the render worker, the search toolbar's renderer and the frame
    /// bitmap.
    /// </summary>
    private void DisposeResources()
    {
        ContextMenuStrip = null;
        Resize -= new EventHandler(OnResize);
        Thread drawThread = marqueeThread;
        // isWorking is cleared first, since the thread was started with it set. Join then blocks
        // until the thread ends; this step is skipped if the thread is already aborted.
        if (drawThread != null && drawThread.ThreadState != System.Threading.ThreadState.Aborted)
        {
            isWorking = false;
            marqueeThread.Join();
        }
        RenderWorker worker = renderWorker;
        if (worker != null)
        {
            worker.Dispose();
            renderWorker = null;
        }
        SearchToolBar toolBar = searchToolBar;
        if (toolBar != null && toolBar.Renderer != null)
        {
            // The renderer is disposed only if it implements IDisposable, but the toolbar's
            // reference to it is cleared either way.
            IDisposable renderer = searchToolBar.Renderer as IDisposable;
            if (renderer != null)
            {
                renderer.Dispose();
            }
            searchToolBar.Renderer = null;
        }
        Bitmap bitmap = frame;
        if (bitmap != null)
        {
            bitmap.Dispose();
            frame = null;
        }
    } ////DisposeResources

    internal bool Deleted
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get { return deleted; }
        [param: MarshalAs(UnmanagedType.U1)]
        set { deleted = value; }
    } ////Deleted

    internal PdfViewer ParentViewer
    {
        get { return this.Viewer; }
    } ////Viewer

    internal Dictionary<int, List<SelectionTracker>> HighLights
    {
        get { return highLights; }
    } ////HighLight

    internal View CurrentView
    {
        get { return currentView; }
    } ////View

    internal Bitmap ReflectanceBmp
    {
        get { return frame; }
    } ////ReflectanceBMP

    internal object RenderLock
    {
        get { return renderLock; }
    } ////RenderLock

    internal ProgressOverlay Overlay
    {
        get { return progressOverlay; }
    }

    internal SelectionTracker Selection
    {
        get { return selectionTracker; }
    }

    internal HighlightHolder Highlighter
    {
        get { return highlightHolder; }
    }

    internal int MouseX
    {
        get { return mouseX; }
    } ////MouseX

    internal int MouseY
    {
        get { return mouseY; }
    } ////MouseY

    internal SearchToolBar SearchBar
    {
        get { return searchToolBar; }
    }

    internal ViewerSettings Settings
    {
        get { return viewerSettings; }
    }

    internal RenderWorker Worker
    {
        get { return renderWorker; }
    }

    internal RangeEventArgs Range
    {
        get { return rangeArgs; }
        set { rangeArgs = value; }
    }

    internal View BasePageView
    {
        get { return basePageView; }
        set
        {
            // Setting a base view pushes it onto the front of the history and makes it current.
            // Entries already in the list stay.
            basePageView = value;
            currentViewNode = viewList.AddFirst(value);
        } ////set
    } ////BasePageView

    internal string ConvertedText
    {
        get { return convertedText; }
        set { convertedText = value; }
    } ////convertedText

    internal int TempPageNumber
    {
        get { return tempPageNo; }
        set { tempPageNo = value; }
    } ////tempPageNo

    internal LinkedListNode<View> CurrentViewNode
    {
        get { return currentViewNode; }
        set { currentViewNode = value; }
    } ////currentViewNode

    /// <summary>
    /// Invalidate only queues a repaint; the wait ends when DrawFrame runs from OnPaint or when
    /// SignalDrawComplete is called. On the thread that handles painting, only a SignalDrawComplete
    /// call from another thread can end the wait.
    /// </summary>
    internal void RefreshAndWait()
    {
        Invalidate();
        waitForPaintEvent.WaitOne();
    } ////RefreshAndWait

    internal void SignalDrawComplete()
    {
        waitForPaintEvent.Set();
    } ////SignalDrawComplete

    /// <summary>
    /// Removes every percent sign, trims the text and parses it with the current culture; text that
    /// does not parse gives 0. Example: " 150 %" becomes "150" and returns 150.
    /// </summary>
    internal float ParseZoomPercent(string fromstr)
    {
        fromstr = fromstr.Replace("%", "").Trim();
        float myvalue = 0.0F;
        float.TryParse(fromstr, out myvalue);
        return myvalue;
    }////ParseZoomPercent

    /// <summary>
    /// Does nothing when marquee zoom is already the cursor mode. Otherwise the tool is created
    /// once and reused afterwards. It becomes currentTool before the viewer is notified, so
    /// handlers of the change already see the new tool.
    /// </summary>
    internal void ActivateMarqueeZoom()
    {
        if (Viewer.CursorMode != CursorMode.MarqueeZoomMode)
        {
            if (marqueeZoomTool == null)
            {
                marqueeZoomTool = new MarqueeZoomTool(this);
            }
            MarqueeZoomTool tool = marqueeZoomTool;
            currentTool = tool;
            tool.Stop();
            CursorModeChangedEventArgs e = new CursorModeChangedEventArgs(CursorMode.MarqueeZoomMode);
            Viewer.NotifyCursorModeChanged(e);
        }
    }////ActivateMarqueeZoom

    internal void AddToHistory(View value)
    {
        // Caps the history: when there are more than 30 entries, one oldest entry is dropped per
        // call, unless it is the current one. currentViewNode must already be set, or the Equals
        // call below throws.
        if (viewList.Count > 30 && viewList.First != currentViewNode)
        {
            viewList.RemoveFirst();
        }
        // A view equal to the current one adds nothing. Otherwise, entries after the current one
        // are discarded and the new view goes after it. Example: with A, B, C and B current,
        // adding D leaves A, B, D with D current.
        if (currentViewNode.Value.Equals(value) == false)
        {
            if (currentViewNode.Previous != null)
            {
                // A view that matches by IsSameView and has the same start page replaces the
                // current entry instead of following it. After trimming, the current node is last,
                // so removing it and calling AddLast puts the new view in its place. The first
                // entry never takes this path, because the Previous check sends it to the else
                // branch.
                if (currentViewNode.Value.IsSameView(value))
                {
                    if (currentViewNode.Value.StartPageNumber == value.StartPageNumber)
                    {
                        TrimHistoryAfter(currentViewNode);
                        viewList.Remove(currentViewNode);
                        currentViewNode = viewList.AddLast(value);
                    }
                    else
                    {
                        TrimHistoryAfter(currentViewNode);
                        currentViewNode = viewList.AddAfter(currentViewNode, value);
                    }
                }
                else
                {
                    TrimHistoryAfter(currentViewNode);
                    currentViewNode = viewList.AddAfter(currentViewNode, value);
                }
            }
            else
            {
                TrimHistoryAfter(currentViewNode);
                currentViewNode = viewList.AddAfter(currentViewNode, value);
            }
        }////if
    }////AddToHistory

    /// <summary>
    /// Removes every node after the given node from that node's own list. Nothing happens when the
    /// node is already last.
    /// </summary>
    internal void TrimHistoryAfter(LinkedListNode<View> node)
    {

        if (node.Next != null)
        {
            LinkedListNode<View> tempNode = node.Next;
            LinkedListNode<View> delNode;
            LinkedList<View> tempList = node.List;
            do
            {
                // Next is read before Remove because a removed node no longer links to its
                // successor.
                delNode = tempNode.Next;
                tempList.Remove(tempNode);

                tempNode = delNode;
            }
            while (delNode != null);
        }////if
    }////TrimHistoryAfter

    /// <summary>
    /// Empties the history and seeds it with GetBaseView's result as the single, current entry.
    /// </summary>
    internal void ResetHistory()
    {
        viewList.Clear();
        currentViewNode = viewList.AddFirst(GetBaseView());

    }////ResetHistory

    internal void RefreshToolBar()
    {
        searchToolBar.RefreshButtons();
    }

    /// <summary>
    /// Works like ActivateMarqueeZoom, but for text selection mode.
    /// </summary>
    internal void ActivateTextSelection()
    {
        if (Viewer.CursorMode != CursorMode.TextSelectionMode)
        {
            if (textSelectTool == null)
            {
                textSelectTool = new TextSelectTool(this);
            }
            TextSelectTool tool = textSelectTool;
            currentTool = tool;
            tool.Stop();
            CursorModeChangedEventArgs e = new CursorModeChangedEventArgs(CursorMode.TextSelectionMode);
            Viewer.NotifyCursorModeChanged(e);
        }////if
    }////ActivateTextSelection

    /// <summary>
    /// Works like ActivateMarqueeZoom, but for panning mode.
    /// </summary>
    internal void ActivatePanning()
    {
        if (Viewer.CursorMode != CursorMode.PanningMode)
        {
            if (panningTool == null)
            {
                panningTool = new PanningTool(this);
            }
            PanningTool tool = panningTool;
            currentTool = tool;
            tool.Stop();
            CursorModeChangedEventArgs e = new CursorModeChangedEventArgs(CursorMode.PanningMode);
            Viewer.NotifyCursorModeChanged(e);
        }////if
    }//// ActivatePanning

    /// <summary>
    /// Works like ActivateMarqueeZoom, but installs the plain mouse tool and reports mode None.
    /// </summary>
    internal void ActivateNoneCursor()
    {
        if (Viewer.CursorMode != CursorMode.None)
        {
            if (defaultTool == null)
            {
                defaultTool = new MouseInteractionTool(this);
            }
            MouseInteractionTool tool = defaultTool;
            currentTool = tool;
            tool.Stop();
            CursorModeChangedEventArgs e = new CursorModeChangedEventArgs(CursorMode.None);
            Viewer.NotifyCursorModeChanged(e);
        }////if
    }//// ActivateNoneCursor

    /// <summary>
    /// Base painting runs first, then the cached frame is drawn, then the overlays over it, and
    /// then Render is called. A ThreadAbortException raised by these steps is caught here.
    /// </summary>
    protected override void OnPaint(PaintEventArgs args)
    {
        base.OnPaint(args);
        try
        {
            DrawFrame(args.Graphics);
            DrawOverlays(args.Graphics);
            Render();
        }
        catch (ThreadAbortException)
        {
        } ////catch
    } ////OnPaint

    private void Initialize(Size size)
    {
        DoubleBuffered = true;
        Size = size;
        MinimumSize = new Size(50, 50);
        renderLock = new object();

        // Reading Handle gives the window handle, so the frame bitmap can be created from that
        // window's Graphics at the control's current size.
        IntPtr bmpHWND = Handle;
        using (Graphics hwndGraphics = Graphics.FromHwnd(bmpHWND))
        {
            frame = new Bitmap(Width, Height, hwndGraphics);
        }
        Color color = Viewer.BackColor;
        BackColor = color;

        Resize += new EventHandler(OnResize);
        viewList = new LinkedList<View>();
        // The history starts empty with no current node. BasePageView or ResetHistory must seed it
        // before AddToHistory runs.
        currentViewNode = null;
        // The thread is a background thread, so it does not keep the process alive. It receives a
        // Graphics from CreateGraphics as its argument, and isWorking is set before Start so the
        // thread sees it as true from the first moment.
        marqueeThread = new Thread(new ParameterizedThreadStart(MarqueeThreadProc));
        marqueeThread.Name = "Draw Cursur";
        marqueeThread.IsBackground = true;
        isWorking = true;
        Graphics graphics = CreateGraphics();
        marqueeThread.Start(graphics);
    } ////Initialize

    private void DrawFrame(Graphics graphics)
    {
        try
        {
            // The copy runs under renderLock, the object that RenderLock hands out, so code that
            // holds that lock while changing frame cannot overlap the copy.
            Monitor.Enter(renderLock);
            Point point = new Point(0, 0);
            graphics.DrawImageUnscaled(this.frame, point);
            paintCount = paintCount + 1;
            // Releases one waiter in RefreshAndWait after each paint.
            waitForPaintEvent.Set();
        }
        finally
        {
            Monitor.Exit(renderLock);
        } ////try/finally                   
    } ////DrawFrame

    /// <summary>
    /// Fills zoomLevels with 20 preset percentages; the computed entries round to 6.25, 12.5, 33.3
    /// and 66.7. A capacity of 23 leaves room for three more entries without the list growing.
    /// </summary>
    private void InitializeScales()
    {
        float temp1 = (float)Math.Round(6.25, 2);
        float temp2 = (float)Math.Round(12.5, 1);
        float temp3 = (float)Math.Round(33.333332061767578, 1);
        float temp4 = (float)Math.Round(66.666664123535156, 1);
        zoomLevels = new List<float>(23);
        float[] levels = new float[20] { 1.00F, temp1, temp2, 25.00F, temp3, 50.00F, temp4, 75.00F, 100.00F, 150.00F, 200.00F, 300.00F, 400.00F, 600.00F, 800.00F, 1200.00F, 1600.00F, 2400.00F, 3200.00F, 6400.00F };
        zoomLevels.AddRange(levels);
    }////InitializeScales

    /// <summary>
    /// Converts a zoom factor to a percentage, with the precision set by its size: below 10 keeps
    /// two decimals, between 10 and 100 keeps one, and any other value keeps none. Examples: 0.0625
    /// gives 6.25, 0.333333 gives 33.3 and 1.5 gives 150. A percentage of exactly 10 falls to the
    /// last branch.
    /// </summary>
    private float ToRoundedPercent(float value)
    {
        double percent = value * 100d;
        if (percent < 10)
        {
            value = (float)System.Math.Round(percent, 2);
        }
        else if (percent < 100 && percent > 10)
        {
            value = (float)System.Math.Round(percent, 1);
        }
        else
        {
            value = (float)System.Math.Round(percent, 0);
        }
        return value;
    }////ToRoundedPercent

    /// <summary>
    /// Reads a native action's file path with the same two-call pattern as BookmarkNode: query the
    /// length with a null buffer, allocate, fill, convert from UTF-16 and free.
    /// </summary>
    private unsafe String GetActionFilePath(void* action)
    {
        void* buffer;
        uint length;
        length = NativeHelpers.GetActionFilePath(action, null, 0);
        buffer = NativeHelpers.malloca(length);
        NativeHelpers.GetActionFilePath(action, buffer, length);
        IntPtr stringPointer = (IntPtr)buffer;
        String path = Marshal.PtrToStringUni(stringPointer);
        NativeHelpers.freea(buffer);
        return path;
    }////GetActionFilePath

    protected override void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
    {
        // Managed cleanup runs only when disposing is true. base.Dispose runs in finally, so the
        // control is released even if DisposeResources throws.
        if (disposing)
        {
            try
            {
                DisposeResources();
            }
            finally
            {
                base.Dispose(true);
            } ////try finally
        }
        else
        {
            base.Dispose(false);
        } ////if
    } ////dispose
} ////Class Declaration

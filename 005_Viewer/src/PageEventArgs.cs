/*
 * Event data whose page number and handled flag can be read and written only inside this assembly,
 * which is also the only place it can be created.
 */
using System;
using ceTe.BelleTor.Viewer;

public class PageEventArgs : EventArgs
{
    private bool handled;
    private bool loaded;
    private bool rendered;
    private bool scrolled;
    private int pageNumber;
    private int pageIndex;

    internal int PageNumber
    {
        get { return pageNumber; }
        set { pageNumber = value; }
    }

    internal bool Handled
    {
        get { return handled; }
        set { handled = value; }
    }

    internal PageEventArgs() : base() { }
}

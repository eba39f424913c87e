/*
 * Holds a span of pages as start and end numbers, both -1 until assigned, plus a selected flag.
 * CopyFrom overwrites this range's start, end and selected values with another range's and returns
 * this instance, so calls can be chained.
 */
using System.Runtime.InteropServices;

internal class PageRange
{
    private int startPage;
    private int endPage;
    private bool selected;
    private bool active;
    
    internal PageRange() {
        this.startPage = -1;
        this.endPage = -1;            
        this.selected = false;
    }

    internal int StartPage {
        get { return startPage; }
        set { startPage = value; }
    }

    internal bool Selected {
        [return: MarshalAs(UnmanagedType.U1)]
        get { return selected; }
		[param:MarshalAs(UnmanagedType.U1)]
            set { selected = value; }
    }

    // Copies another range into this one
    [System.Runtime.CompilerServices.SpecialName]
    internal PageRange CopyFrom(PageRange other) {
            // other must not be null; its private fields are read directly.
            this.endPage = other.endPage;
            this.startPage = other.startPage;
            this.selected = other.selected;
        return this;
    }        
}

/*
 * Records where a page is placed and how it is scaled: page number, location, origin, size and
 * scale. Origin has no setter and keeps its constructor value. Clone builds a new instance from
 * the current fields. Point and Size are structs, so changing the copy leaves the source
 * unchanged.
 */
using System.Drawing;

internal class PageLayout
{       
    private int pageNumber;
    private Point origin;
    private Point location;
    private Size size;
    private float scale;

    /// <summary>
    /// The parameters take location before origin, so swapped arguments exchange the two points
    /// without any error.
    /// </summary>
    internal PageLayout(int pageNumber, Point location, Point origin, Size size, float scale) {
        this.pageNumber = pageNumber;
        this.location = location;
        this.size = size;
        this.origin = origin;
        this.scale = scale;
    }

    internal int PageNumber {
        get { return pageNumber;}
        set { pageNumber = value; }
    }

    internal Point Origin {
        get { return origin; }
    }

    internal Point Location {
        get { return location; }
        set { location = value; }
    }

    internal Size Size {
        get { return size; }
        set { size = value; }
    }        

    internal float Scale {
        get { return scale; }
        set { scale = value; }
    }        

    internal PageLayout Clone() {
        return new PageLayout(pageNumber, location, origin, size, scale);
    }
}

/// <summary>
/// Pairs a PageRange with an int index; a new holder starts with index -1 and a fresh range, and
/// both can be replaced.
/// </summary>
internal class PageRangeHolder
{
    private int index;
    private PageRange range;
        
    internal PageRangeHolder() {
        this.index = -1;
        this.range = new PageRange();
    }   
    
    internal PageRange Range {
        get { return range; }
        set { range = value; }
    }

    internal int Index {
        get { return index; }
        set { index = value; }
    }
}

using System.Windows.Forms;
using System.Drawing;

internal class HighlightHolder : BaseObject
{
    private Brush highlightBrush;
    private ValuePair pair;

    internal HighlightHolder()
    {
        this.highlightBrush = new SolidBrush(Color.FromArgb(130, 255, 120, 0));
        this.pair = new ValuePair();
    }

    /// <summary>Whether page and character index are the current search hit (Pair: page, index).</summary>
    internal bool IsCurrent(int page, int index)
    {
        return this.pair.First is int && (int)this.pair.First == page && this.pair.Second is int && (int)this.pair.Second == index;
    }

    internal ValuePair Pair {
        get {return pair;}
    }

    internal void Refresh()
    {
        // resets the value pair.
        this.pair.Reset();
    }

    internal Brush HighlightBrush {
        get { return highlightBrush; }
    }
}

using System.Windows.Forms;
using System.Drawing;

internal class HighlightHolder : BaseObject
{
    private Brush highlightBrush;
    private ValuePair pair;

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

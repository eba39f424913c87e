/// <summary>
/// Event data for a character range, with fields for its start and end pages and points, line
/// height, rotation and direction. Only RangeStart is exposed, as a read-write property, and the
/// constructor sets nothing.
/// </summary>
internal class RangeEventArgs : System.EventArgs
{
    // Fields
    private int rangeStart;
    private int rangeEnd;
    private int startPageIndex;
    private int endPageIndex;
    private int startX;
    private int startY;
    private int endX;
    private int endY;
    private int lineHeight;
    private int rotation;
    private int direction;

    // Methods
    public RangeEventArgs()
    {
    }

    // Properties
    internal int RangeStart
    {
        get
        {
            return this.rangeStart;
        }
        set
        {
            this.rangeStart = value;
        }
    }
}

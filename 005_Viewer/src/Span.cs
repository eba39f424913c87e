/// <summary>
/// Pair of integer Start and End positions; the struct does not check their order.
/// </summary>
internal struct Span
{
    public int Start;
    public int End;
}

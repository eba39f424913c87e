/// <summary>
/// Named border widths; values rise by 32 until Huge, only 16 above Large.
/// </summary>
internal enum BorderWidth
{
    None = 0, Small = 32, Medium = 64, Large = 96, Huge = 112
}

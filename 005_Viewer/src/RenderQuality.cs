/// <summary>
/// Seven ordered quality levels, from Draft at 0 to Maximum at 6.
/// </summary>
internal enum RenderQuality
{
    Draft = 0, Low = 1, Medium = 2, Normal = 3, High = 4, Ultra = 5, Maximum = 6
}

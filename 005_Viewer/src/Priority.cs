/// <summary>
/// Three priority levels; Primary has the highest value, 2, and Tertiary 0.
/// </summary>
internal enum Priority
{
    Primary = 2, Secondary = 1, Tertiary = 0
}

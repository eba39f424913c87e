/// <summary>
/// Three named placement values numbered 1 to 3, with no zero member.
/// </summary>
internal enum HorizontalPlacement
{
    Alpha = 2, Beta = 3, Gamma = 1
}

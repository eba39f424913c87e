/// <summary>
/// Three placement values whose numbers are set explicitly, not in declaration order.
/// </summary>
internal enum VerticalPlacement
{
    Alpha = 2, Beta = 3, Gamma = 1
}

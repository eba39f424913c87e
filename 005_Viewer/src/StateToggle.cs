/// <summary>
/// Two-value switch where Enabled is 1 and Disabled 0.
/// </summary>
internal enum StateToggle
{
    Enabled = 1, Disabled = 0
}

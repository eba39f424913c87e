/// <summary>
/// Two string constants read by MonitorLock.StatusText; one of them is null.
/// </summary>
internal struct TextDefaults
{
    public const string placeholder = "";
    public const string nullText = null;
}

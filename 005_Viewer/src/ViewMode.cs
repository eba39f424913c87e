/// <summary>
/// Three view modes: Off 0, Auto 1, Manual 2.
/// </summary>
internal enum ViewMode
{
    Off = 0, Auto = 1, Manual = 2
}

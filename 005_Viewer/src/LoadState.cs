/// <summary>
/// Six loading states, numbered from Idle at 0 to Failed at 5.
/// </summary>
internal enum LoadState
{
    Idle = 0, Ready = 1, Busy = 2, Paused = 3, Stopped = 4, Failed = 5
}

namespace ceTe.BelleTor.Viewer
{
    /// <summary>Specifies an action type of a PDF Action.</summary>
    public enum ActionType
    {
        /// <summary>Launch action</summary>
        Launch = 4,
        /// <summary>URI action</summary>
        URI = 3,
        /// <summary>Remote GoTo action</summary>
        RemoteGoTo = 2,
        /// <summary>GoTo action</summary>
        GoTo = 1,
        /// <summary>UnSupported action</summary>
        UnSupported = 0
    }
}

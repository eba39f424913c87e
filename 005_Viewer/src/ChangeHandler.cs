/// <summary>
/// Delegate for change notifications carrying the sender and a BookmarkEventArgs.
/// </summary>
internal delegate void ChangeHandler(object sender, BookmarkEventArgs e);

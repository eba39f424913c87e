/// <summary>
/// Empty base type with no members; HighlightHolder and SelectionTracker derive from it.
/// </summary>
internal class BaseObject
{
}

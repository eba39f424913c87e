/*
 * Clockwise quarter turns: 0 none, 1 is 90°, 2 is 180°, 3 is counterclockwise 90°.
 */
namespace ceTe.BelleTor.Viewer
{
    public enum Orientation
    {
        Normal = 0, RotatedClockwise90d = 1, Rotated180d = 2, RotatedCounterClockwise90d = 3
    }
}

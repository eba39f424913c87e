/*
 * Width and height pair with sequential layout, keeping field order for interop.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
internal struct Dimensions
{
    public int Width;
    public int Height;
}

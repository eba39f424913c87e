/*
 * Declares cdecl delegate types for native callbacks: one reads size bytes from a stream at a
 * position into a buffer and returns an int, one receives an index with x and y coordinates.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Windows.Forms;


#pragma warning disable 1591

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal unsafe delegate int ReadCallback(void* stream, uint position, byte* buffer, uint size);

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void DrawCallback(int index, double x, double y);

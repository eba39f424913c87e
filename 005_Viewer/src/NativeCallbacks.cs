/*
 * Two cdecl delegate types, so native code can call them as function pointers.
 */
using System.Runtime.InteropServices;

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void CoordinateCallback(int index, double x, double y);
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal unsafe delegate int NativeWriteCallback(void* context, uint position, byte* buffer, uint length);

// Stand-in for the native iOS device library's operator delete, for the records it hands out.
using System;
using System.Runtime.InteropServices;

public static unsafe class NativeMethods
{
    /// <summary>
    /// Frees a record that this library allocated; the whole block goes, whatever size is given.
    /// </summary>
    public static void delete(void* pointer, uint size)
    {
        Marshal.FreeHGlobal((IntPtr)pointer);
    }
}

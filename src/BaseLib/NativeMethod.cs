/*
 * Declares three kernel32 functions through P/Invoke, so callers can load a native library at run
 * time, look up an exported function's address by name, and release the library again.
 */
using System;
using System.Runtime.InteropServices;

namespace Jupiter.BaseLib
{
    public static class NativeMethod
    {
        [DllImport("kernel32.dll")]
        public static extern IntPtr LoadLibrary([MarshalAs(UnmanagedType.LPStr)] string lpLibFileName);

        [DllImport("kernel32.dll")]
        public static extern IntPtr GetProcAddress(IntPtr hModule, [MarshalAs(UnmanagedType.LPStr)] string lpProcName);

        [DllImport("kernel32.dll")]
        public static extern bool FreeLibrary(IntPtr hModule);
    }
}

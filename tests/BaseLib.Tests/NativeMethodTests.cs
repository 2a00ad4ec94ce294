/*
 * Loads the system zlib through NativeMethod, resolves zlibVersion and calls it through a
 * delegate. It then frees the library and checks the zero or false results for a missing symbol, a
 * second free, a lookup on a freed handle and a missing library.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

namespace Jupiter.BaseLib.Tests
{
    public class NativeMethodTests
    {
        /// <summary>
        /// zlibVersion takes no arguments and returns a pointer to a C string, read below with
        /// PtrToStringAnsi.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr ZlibVersion();

        [Fact]
        public void LoadsResolvesCallsAndFreesALibrary()
        {
            IntPtr handle = NativeMethod.LoadLibrary("libz.so.1");
            Assert.NotEqual(IntPtr.Zero, handle);
            IntPtr address = NativeMethod.GetProcAddress(handle, "zlibVersion");
            Assert.NotEqual(IntPtr.Zero, address);
            ZlibVersion zlibVersion = Marshal.GetDelegateForFunctionPointer<ZlibVersion>(address);
            Assert.Matches(@"^1\.\d+\.\d+", Marshal.PtrToStringAnsi(zlibVersion()));
            Assert.Equal(IntPtr.Zero, NativeMethod.GetProcAddress(handle, "noSuchFunction"));

            Assert.True(NativeMethod.FreeLibrary(handle));
            Assert.False(NativeMethod.FreeLibrary(handle));
            Assert.Equal(IntPtr.Zero, NativeMethod.GetProcAddress(handle, "zlibVersion"));
            Assert.Equal(IntPtr.Zero, NativeMethod.LoadLibrary("libnosuchlibrary.so"));
        }
    }
}

using System;
using System.Runtime.InteropServices;

namespace Iisu.PInvoke.Interop
{
    /// <summary>
    /// Library-level native entry points, and the system calls used to load the SDK and copy blocks.
    /// </summary>
    internal static class IisuFunctions
    {
        internal static class Iisu
        {
            [DllImport("iisuSDK.dll")]
            public static extern ErrorC iisu_getContext(out IntPtr context);
        }

        internal static class WindowsFunctions
        {
            [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
            public static extern IntPtr LoadLibrary(string fileName);

            /// <summary>
            /// Copies count bytes from src to dest; the blocks must not overlap.
            /// </summary>
            public static unsafe void memcpy(IntPtr dest, IntPtr src, int count)
            {
                Buffer.MemoryCopy((void*)src, (void*)dest, count, count);
            }
        }
    }
}

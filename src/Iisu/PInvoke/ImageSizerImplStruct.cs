/*
 * Sequential native layout: a pointer field, func, followed by an ImageSizerType.
 */
using System;
using System.Runtime.InteropServices;
using Iisu;

namespace Iisu.PInvoke
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct ImageSizerImplStruct
    {
        public IntPtr func;
        public ImageSizerType Type;
    }
}

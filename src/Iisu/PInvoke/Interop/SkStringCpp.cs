/*
 * Sequential layout of a uint Size followed by a pointer, matched field for field with a native
 * string record.
 */
using System;
using System.Runtime.InteropServices;
using Iisu;

namespace Iisu.PInvoke.Interop
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct SkStringCpp
    {
        public uint Size;
        public IntPtr ptr;
    }
}

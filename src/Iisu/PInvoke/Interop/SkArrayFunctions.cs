/*
 * P/Invoke entry points in iisuSDK.dll for native arrays held as IntPtr. Every call passes a
 * TypeInfoC, creation included, and every call after creation also passes the array pointer.
 */
using System;
using System.Runtime.InteropServices;
using Iisu;
using Iisu.PInvoke;

namespace Iisu.PInvoke.Interop
{
    internal static class SkArrayFunctions
    {
        /* automatically generated */
        [DllImport("iisuSDK.dll")]
        public static extern IntPtr  iisu_createArray(TypeInfoC typeInfo);
        [DllImport("iisuSDK.dll")]
        public static extern void iisu_destroyArray(IntPtr  array, TypeInfoC typeInfo);
        [DllImport("iisuSDK.dll")]
        public static extern uint SkArray_getSize(IntPtr  array, TypeInfoC typeInfo);
        [DllImport("iisuSDK.dll")]
        public static extern IntPtr  SkArray_getPtr(IntPtr  array, TypeInfoC typeInfo);
        /// <summary>
        /// index is an int while sizes from SkArray_getSize come back as uint, so callers convert
        /// between the two.
        /// </summary>
        [DllImport("iisuSDK.dll")]
        public static extern IntPtr  SkArray_getElementPtr(IntPtr array, TypeInfoC typeInfo, int index);
    }
}

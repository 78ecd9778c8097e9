/*
 * P/Invoke entry points in iisuSDK.dll for native images held as IntPtr. They create and destroy
 * images, read infos by ref into an ImageImpl.ImgInfoImpl, fetch the raw pointer, resize and copy.
 */
using System;
using System.Runtime.InteropServices;
using Iisu;
using Iisu.PInvoke;

namespace Iisu.PInvoke.Interop
{
    internal static class SkImageFunctions
    {
        /* automatically generated */
        [DllImport("iisuSDK.dll")]
        public static extern IntPtr  iisu_createImage();
        [DllImport("iisuSDK.dll")]
        public static extern void iisu_destroyImage(IntPtr  img);
        [DllImport("iisuSDK.dll")]
        public static extern void SkImage_getImageInfos(IntPtr  img, ref  ImageImpl.ImgInfoImpl infos);
        [DllImport("iisuSDK.dll")]
        public static extern IntPtr  SkImage_getRAW(IntPtr  img);
        /// <summary>
        /// UnmanagedType.Bool marshals forceReallocation as a 4-byte Win32 BOOL.
        /// </summary>
        [DllImport("iisuSDK.dll")]
        public static extern void SkImage_resize(IntPtr  img, ref  ImageImpl.ImgInfoImpl infos, [MarshalAs(UnmanagedType.Bool)]bool forceReallocation);
        /// <summary>
        /// Arguments go source first, destination second.
        /// </summary>
        [DllImport("iisuSDK.dll")]
        public static extern void SkImage_copyImage(IntPtr  src, IntPtr  dst);
    }
}

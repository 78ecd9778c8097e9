using System;
using System.Runtime.InteropServices;

namespace Iisu.PInvoke.Interop
{
    /// <summary>
    /// Native meta info entry points: a description and named attributes, all as SkStrings owned
    /// by the meta info.
    /// </summary>
    internal static class SkMetaInfoFunctions
    {
        [DllImport("iisuSDK.dll")]
        public static extern void iisu_destroyMetaInfo(IntPtr metaInfo);
        [DllImport("iisuSDK.dll")]
        public static extern /*SkStringPtr*/ IntPtr SkMetaInfo_getDescription(IntPtr metaInfo);
        [DllImport("iisuSDK.dll")]
        public static extern int SkMetaInfo_getNumberOfAttributes(IntPtr metaInfo);
        [DllImport("iisuSDK.dll")]
        public static extern /*SkStringPtr*/ IntPtr SkMetaInfo_getAttributeName(IntPtr metaInfo, int index);
        [DllImport("iisuSDK.dll")]
        public static extern /*SkStringPtr*/ IntPtr SkMetaInfo_getAttributeValue(IntPtr metaInfo, int index);
    }
}

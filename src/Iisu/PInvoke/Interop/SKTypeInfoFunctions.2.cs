using System.Runtime.InteropServices;
using System;

namespace Iisu.PInvoke.Interop
{
    /// <exclude/>
    internal class SKTypeInfoFunctions
    {
        /// <summary>
        /// Every entry point uses StdCall, so it must match the native export's calling convention
        /// or the stack is unbalanced after each call.
        /// </summary>
        [DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 SkTypeInfo_getTypeID(UInt32 typeInfoID);

        [DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void SkTypeInfo_getName(UInt32 typeInfoID, IntPtr name);

        [DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern TypeInfoCharacteristic SkTypeInfo_getCharacteristics(UInt32 typeInfoID);

        [DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 SkTypeInfo_removeReturn(UInt32 type);

        [DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 SkTypeInfo_removeArray(UInt32 type);

        [DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 SkTypeInfo_removeConstRef(UInt32 type);


        #region C# wrappers

        /// <summary>
        /// Native code writes the name into a string object we create, so the string is read before
        /// the native object is destroyed; reading after destroy would touch freed memory.
        /// </summary>
        public static string SkTypeInfo_getName(UInt32 typeInfoID)
        {
            IntPtr nativeStringPtr = SkStringFunctions.iisu_createString();
            SkTypeInfo_getName(typeInfoID, nativeStringPtr);

            string tempString = SkStringFunctions.SkString_ptr(nativeStringPtr);
            SkStringFunctions.iisu_destroyString(nativeStringPtr);

            return tempString;
        }

        #endregion
    }
}

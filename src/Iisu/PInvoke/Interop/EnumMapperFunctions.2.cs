using System;
using System.Runtime.InteropServices;

namespace Iisu.PInvoke.Interop
{

    /// <exclude/>
    internal static class EnumMapperFunctions
    {

        /// <summary>
        /// Mappers created here are owned by the caller and must be released through
        /// iisu_destroyEnumMapper.
        /// </summary>
        [DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr iisu_createEnumMapper();

        [DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void iisu_destroyEnumMapper(IntPtr enumMapper);

        [DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern ErrorC SkEnumMapper_getName(IntPtr enumMapper, uint id, IntPtr name);

        /// <summary>
        /// Names cross the boundary through SkStringMarshaller rather than a plain string pointer,
        /// so the native side receives its own string type.
        /// </summary>
        [DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern ErrorC SkEnumMapper_getID(IntPtr enumMapper, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(SkStringMarshaller))] String name, out uint id);

        [DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void SkEnumMapper_add(IntPtr enumMapper, uint id, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(SkStringMarshaller))] String name);

        [DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr SkEnumMapper_getEnum(IntPtr enumMapper, uint id);

        [DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern uint SkEnumMapper_getNumID(IntPtr enumMapper);


        #region C# wrappers

        /// <summary>
        /// Same create, fill, read, destroy order as the type-name wrapper; the name is copied out
        /// even when the returned error reports failure.
        /// </summary>
        public static ErrorC SkEnumMapper_getName(IntPtr enumMapper, uint id, out string name)
        {
            IntPtr namePtr = SkStringFunctions.iisu_createString();
            ErrorC returnValue = SkEnumMapper_getName(enumMapper, id, namePtr);
            name = SkStringFunctions.SkString_ptr(namePtr);
            SkStringFunctions.iisu_destroyString(namePtr);
            return returnValue;
        }

        #endregion
    }

}

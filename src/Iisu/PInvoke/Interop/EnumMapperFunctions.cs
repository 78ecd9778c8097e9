/*
 * Declares native calls for an enum mapper: creation and destruction, lookups between numeric IDs
 * and names in both directions, adding a pair, and counting IDs. The pointer from
 * iisu_createEnumMapper is the first argument of every other call and is released through
 * iisu_destroyEnumMapper.
 */
using System;
using System.Runtime.InteropServices;

namespace Iisu.PInvoke.Interop
{
	internal static class EnumMapperFunctions
	{
		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr iisu_createEnumMapper();
	    
		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern void iisu_destroyEnumMapper(IntPtr enumMapper);

		[DllImport("iisuSDK.dll", EntryPoint = "SkEnumMapper_getName", CallingConvention = CallingConvention.StdCall)]
		private static extern ErrorC SkEnumMapper_getName1(IntPtr enumMapper, uint id, IntPtr name);
        public static ErrorC SkEnumMapper_getName(IntPtr enumMapper, uint id, out String name)
        {
            // name is filled from the native string whatever code is returned, so a caller must
            // check rc before relying on it. The temporary native string is destroyed before the
            // method returns.
            IntPtr namePtr = SkStringFunctions.iisu_createString();
            ErrorC rc = SkEnumMapper_getName1( enumMapper, id, namePtr );
            name = SkStringFunctions.SkString_ptr(namePtr);
            SkStringFunctions.iisu_destroyString(namePtr);
            return rc;
        }

		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern ErrorC SkEnumMapper_getID(IntPtr enumMapper, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Iisu.PInvoke.Interop.SkStringMarshaller" )] string name, out uint id);

		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void SkEnumMapper_add(IntPtr enumMapper, uint id, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Iisu.PInvoke.Interop.SkStringMarshaller" )] string name);

		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr SkEnumMapper_getEnum(IntPtr enumMapper, uint id);

		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern uint SkEnumMapper_getNumID(IntPtr enumMapper);


	}
}

/*
 * Declares the native entry points that work on type identifiers and adds one managed helper that
 * turns the native name output into a .NET string. Every import passes the identifier by value as
 * a uint with the stdcall convention.
 */
using System;
using System.Runtime.InteropServices;

// Functions defined in iisuSDK that address the SkTypeInfo structure

namespace Iisu.PInvoke.Interop
{
	internal class SKTypeInfoFunctions
	{

		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern uint SkTypeInfo_getTypeID(uint typeInfoID);

		[DllImport("iisuSDK.dll", EntryPoint = "SkTypeInfo_getName", CallingConvention = CallingConvention.StdCall)]
		private static extern void SkTypeInfo_getName1(uint typeInfoID, IntPtr name);
		public static string SkTypeInfo_getName(uint typeInfoID)
		{
			// The name comes back through a native string object: it is created, filled by the
			// native call, copied into a managed string, then destroyed. The copy must happen
			// before the destroy call.
			IntPtr nm = SkStringFunctions.iisu_createString();
			SkTypeInfo_getName1( typeInfoID, nm );
			string str = SkStringFunctions.SkString_ptr(nm);
			SkStringFunctions.iisu_destroyString(nm);
			return str;
		}


		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern TypeInfoCharacteristic SkTypeInfo_getCharacteristics(uint typeInfoID);


		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern uint SkTypeInfo_removeReturn(uint type);

		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern  uint SkTypeInfo_removeArray(uint type);

		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern  uint SkTypeInfo_removeConstRef(uint type);




	}
}

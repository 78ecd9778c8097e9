using System;
using System.Runtime.InteropServices;

namespace Iisu.PInvoke.Interop
{
	static class SkStringFunctions
	{

		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern IntPtr iisu_createString();

		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern void iisu_destroyString(IntPtr str);

		/// <summary>
		/// The raw entry point is private; the public SkString_ptr wraps it to return a managed
		/// string.
		/// </summary>
		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall, EntryPoint="SkString_ptr")]
		private static extern IntPtr SkString_ptr1(IntPtr str);

		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern void SkString_resize(IntPtr str, UInt32 size);

		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern void SkString_copyFrom(IntPtr str, [MarshalAs(UnmanagedType.LPStr)]string src, int size);

		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern UInt32 SkString_size(IntPtr str);

		public static string SkString_ptr(IntPtr str)
		{
			// The pointer refers to the native string's own buffer, so the text is copied here and
			// must be read before that string is destroyed. A null pointer gives null.
			IntPtr ptr = SkString_ptr1(str);
			return Marshal.PtrToStringAnsi(ptr);
		}
		
	}
}

/*
 * Passes strings between managed code and the SDK's native string objects. For a call, the custom
 * marshaller creates a native string, copies the managed text into it and destroys it afterwards.
 * Results are read back as ANSI text. SkStringFunctions holds the imported native calls the
 * marshaller uses.
 */
using System;
using System.Runtime.InteropServices;

namespace Iisu.PInvoke.Interop
{
	class SkStringMarshaller : ICustomMarshaler
	{
		static SkStringMarshaller marshaler;

		/// <summary>
		/// One shared instance is created on the first request and returned for every cookie; the
		/// cookie is ignored.
		/// </summary>
		public static ICustomMarshaler GetInstance(string cookie)
		{
			if (marshaler == null)
				marshaler = new SkStringMarshaller();

			return marshaler;
		}


		public void CleanUpManagedData(object ManagedObj)
		{
		}

		/// <summary>
		/// Pairs with MarshalManagedToNative: each native string created there is destroyed here
		/// once the call has finished.
		/// </summary>
		public void CleanUpNativeData(IntPtr pNativeData)
		{
			SkStringFunctions.iisu_destroyString(pNativeData);
		}

		public int GetNativeDataSize()
		{
			return -1;
		}

		public IntPtr MarshalManagedToNative(object ManagedObj)
		{
			// Convert.ToString turns a null object into an empty string, so a null argument gives
			// an empty native string. The copy length is the character count of the text.
			string text = Convert.ToString(ManagedObj);
			IntPtr s = SkStringFunctions.iisu_createString();
			SkStringFunctions.SkString_copyFrom(s, text, text.Length);
			return s;
		}

		public object MarshalNativeToManaged(IntPtr pNativeData)
		{
			return SkStringFunctions.SkString_ptr(pNativeData);
		}
	}

	/// <summary>
	/// SkString functions from the iisu SDK DLL
	/// </summary>
	static class SkStringFunctions
	{
		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern /*SkStringPtr*/ IntPtr iisu_createString();

		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern void iisu_destroyString(/*SkStringPtr*/ IntPtr str);

		[DllImport("iisuSDK.dll", EntryPoint = "SkString_ptr", CallingConvention = CallingConvention.StdCall)]
		static extern IntPtr SkString_ptr1(/*SkStringPtr*/ IntPtr str);

		/// <summary>
		/// Wraps the raw export so callers get a managed string copied from the native buffer as
		/// ANSI text, read up to its first zero byte.
		/// </summary>
		public static String SkString_ptr(/*SkStringPtr*/ IntPtr str)
		{
			return Marshal.PtrToStringAnsi(SkString_ptr1(str));
		}

		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern void SkString_resize(/*SkStringPtr*/ IntPtr str, UInt32 size);

		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern void SkString_copyFrom(IntPtr str, string src, Int32 size);

		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern UInt32 SkString_size(IntPtr str);
	}
}

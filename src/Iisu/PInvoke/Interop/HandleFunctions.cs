/*
 * Declares iisuSDK.dll entry points that act on a handle, covering devices, managers, sharing,
 * configuration and version. Each native call returns an ErrorC status and passes results back
 * through out parameters. Calls that produce a string use a private import that fills a native
 * string object. A public wrapper creates that object, passes it in, copies its text out and
 * destroys it, so callers never hold native strings.
 */
using System;
using System.Runtime.InteropServices;

namespace Iisu.PInvoke.Interop
{
	static class HandleFunctions
	{

		/// <summary>
		/// The device configuration is converted by the custom marshaller named in the attribute,
		/// and the created device pointer comes back through device.
		/// </summary>
		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern ErrorC iisuHandle_initializeDevice(IntPtr iisuHandle, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Iisu.PInvoke.DeviceConfigurationMarshaller") ]DeviceConfigurationImpl deviceConfig, out IntPtr device);

		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern ErrorC iisuHandle_initializeDeviceFromConfig(IntPtr iisuHandle, IntPtr configurator, out IntPtr device);

		/// <summary>
		/// UnmanagedType.Bool reads status as a 4-byte Win32 BOOL rather than a 1-byte value.
		/// </summary>
		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern ErrorC iisuHandle_isDeviceInitialized(IntPtr iisuHandle, [MarshalAs(UnmanagedType.Bool)]out bool status);

		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern ErrorC iisuHandle_getDevice(IntPtr iisuHandle, out IntPtr device);

		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern ErrorC iisuHandle_getCommandManager(IntPtr iisuHandle, out IntPtr commandManager);

		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern ErrorC iisuHandle_getEventManager(IntPtr iisuHandle, out IntPtr eventManager);

		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern ErrorC iisuHandle_shareHandle(IntPtr iisuHandle, out IntPtr sharedHandle);

		/// <summary>
		/// Both strings are turned into native string objects by SkStringMarshaller, which destroys
		/// them after the call. updateConfigFile is sent as a 4-byte BOOL.
		/// </summary>
		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern ErrorC iisuHandle_setConfigString(IntPtr iisuHandle, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Iisu.PInvoke.Interop.SkStringMarshaller")]string xpath, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Iisu.PInvoke.Interop.SkStringMarshaller")]string value, [MarshalAs(UnmanagedType.Bool)]bool updateConfigFile);

		/// <summary>
		/// This import is private because the caller must supply an already created native string
		/// to receive the value. EntryPoint keeps the native name free for the public wrapper.
		/// </summary>
		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall, EntryPoint="iisuHandle_getConfigString")]
		private static extern ErrorC iisuHandle_getConfigString1(IntPtr iisuHandle, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Iisu.PInvoke.Interop.SkStringMarshaller")]string path, IntPtr value);

		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern ErrorC iisuHandle_getConfigPathCount(IntPtr iisuHandle, out int count);

		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall, EntryPoint="iisuHandle_getConfigPath")]
		private static extern ErrorC iisuHandle_getConfigPath1(IntPtr iisuHandle, int index, IntPtr path);

		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern ErrorC iisuHandle_saveConfigFile(IntPtr iisuHandle);


		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "iisuHandle_getVersion")]
		private static extern ErrorC iisu_GetVersion_1(IntPtr iisuHandle, IntPtr version);


		/// <summary>
		/// Creates a native string, lets the library fill it, copies its text into value and then
		/// destroys it. The copy is made even when err reports failure, so check err before
		/// trusting value.
		/// </summary>
		public static ErrorC iisuHandle_getConfigString(IntPtr iisuHandle, string path, out string value)
		{
			IntPtr valueString = SkStringFunctions.iisu_createString();
			ErrorC err = iisuHandle_getConfigString1(iisuHandle, path, valueString);
			// The copy must be taken before iisu_destroyString, since the native text is gone
			// after that call.
			value = SkStringFunctions.SkString_ptr(valueString);
			SkStringFunctions.iisu_destroyString(valueString);
			return err;
		}

		/// <summary>
		/// Follows the same create, fill, copy and destroy sequence as iisuHandle_getConfigString,
		/// for the path at the given index.
		/// </summary>
		public static ErrorC iisuHandle_getConfigPath(IntPtr iisuHandle, int index, out string path)
		{
			IntPtr pathValue = SkStringFunctions.iisu_createString();
			ErrorC err = iisuHandle_getConfigPath1(iisuHandle, index, pathValue);
			path = SkStringFunctions.SkString_ptr(pathValue);
			SkStringFunctions.iisu_destroyString(pathValue);
			return err;
		}

		/// <summary>
		/// Follows the same sequence for the version string, calling the private import that
		/// carries the native entry name.
		/// </summary>
		public static ErrorC iisu_GetVersion(IntPtr iisuHandle, out string version)
		{
			IntPtr versionValue = SkStringFunctions.iisu_createString();
			ErrorC err = iisu_GetVersion_1(iisuHandle, versionValue);
			version = SkStringFunctions.SkString_ptr(versionValue);
			SkStringFunctions.iisu_destroyString(versionValue);
			return err;
		}
	}
}

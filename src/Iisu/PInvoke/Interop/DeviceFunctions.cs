/*
 * Declares the native calls made against a device pointer: registering and reading data by path;
 * registering, reading and writing parameters; querying names, types, meta information and
 * attributes; fetching the command and event managers; and controlling start, stop, status and
 * frames. Registration calls return an integer ID that the later get, set and unregister calls
 * take in place of the path. Each name query is wrapped so that a temporary native string is
 * created, filled, copied into a .NET string and destroyed. Input strings go through
 * SkStringMarshaller, and booleans are marshalled as 4-byte Win32 BOOL values. Every call returns
 * an ErrorC.
 */
using System;
using System.Runtime.InteropServices;

namespace Iisu.PInvoke.Interop
{
	internal static class DeviceFunctions
	{

		/// <summary>
		/// dataID is the handle for this registration. SkDevice_getData, SkDevice_unregisterData
		/// and the auto-update calls take it instead of the path.
		/// </summary>
		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern ErrorC SkDevice_registerData(IntPtr device, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Iisu.PInvoke.Interop.SkStringMarshaller" )] string path, TypeInfoC typeInfo, out int dataID );

		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern ErrorC SkDevice_unregisterData(IntPtr device, int dataID );

		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern ErrorC SkDevice_setDataAutoUpdateFlag(IntPtr device, int dataID, [MarshalAs(UnmanagedType.Bool)] bool autoUpdate);

		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern ErrorC SkDevice_isDataAutoUpdated(IntPtr device, int dataID, [MarshalAs(UnmanagedType.Bool)] out bool isAutoUpdated);

		/// <summary>
		/// The native side returns only an address for the data through the out parameter. typeInfo
		/// is passed by value as its uint identifier.
		/// </summary>
		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern ErrorC SkDevice_getData(IntPtr device, int dataId, TypeInfoC typeInfo, out IntPtr data);

		/// <summary>
		/// The same onlyRegisteredData flag selects which set of data is counted here and which set
		/// the index in SkDevice_getDataName refers to.
		/// </summary>
		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern ErrorC SkDevice_getDataCount( IntPtr device, [MarshalAs(UnmanagedType.Bool)] bool onlyRegisteredData, out int count);

        [DllImport("iisuSDK.dll", EntryPoint = "SkDevice_getDataName", CallingConvention = CallingConvention.StdCall)]
        static extern ErrorC SkDevice_getDataName1(IntPtr device, int index, [MarshalAs(UnmanagedType.Bool)] bool onlyRegisteredData, IntPtr name);
		public static ErrorC SkDevice_getDataName(IntPtr device, int index, [MarshalAs(UnmanagedType.Bool)] bool onlyRegisteredData, out string name)
        {
            // Follows the same create, fill, copy and destroy sequence as the other name wrappers.
            // name is assigned even when rc reports a failure.
            IntPtr namePtr = SkStringFunctions.iisu_createString();
            ErrorC rc = SkDevice_getDataName1(device, index, onlyRegisteredData, namePtr);
            name = SkStringFunctions.SkString_ptr(namePtr);
            SkStringFunctions.iisu_destroyString(namePtr);
            return rc;
        }


		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern ErrorC SkDevice_getDataType(IntPtr device, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Iisu.PInvoke.Interop.SkStringMarshaller" )] string path, out TypeInfoC typeInfo );

		/// <summary>
		/// Unlike the wrapped name queries, this call takes a raw native string pointer. The caller
		/// must create it with iisu_createString, read it, and destroy it.
		/// </summary>
		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern ErrorC SkDevice_getDataTypeName(IntPtr device, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Iisu.PInvoke.Interop.SkStringMarshaller" )] string path, IntPtr name);
		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern ErrorC SkDevice_getCommandManager(IntPtr device, out IntPtr commandManager );

		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern ErrorC SkDevice_getEventManager(IntPtr device, out IntPtr eventManager );

		/// <summary>
		/// paramId is the handle for this parameter. SkDevice_getParameter and
		/// SkDevice_setParameter take it instead of the path.
		/// </summary>
		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern ErrorC SkDevice_registerParameter(IntPtr device, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Iisu.PInvoke.Interop.SkStringMarshaller" )] string path, TypeInfoC typeInfo, out int paramId );

		/// <summary>
		/// The native side writes into the caller's buffer at parameterReturned, which must be
		/// large enough for the type described by typeInfo. Note that the argument order differs
		/// from SkDevice_setParameter, where the data pointer comes before typeInfo.
		/// </summary>
		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern ErrorC SkDevice_getParameter(IntPtr device, int paramId, TypeInfoC typeInfo, IntPtr parameterReturned);

		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern ErrorC SkDevice_setParameter(IntPtr device, int paramId, IntPtr dataSent, TypeInfoC typeInfo);

        /// <summary>
        /// Declared without an explicit CallingConvention, so the DllImport default applies. On
        /// Windows this is the platform default, which is stdcall on x86.
        /// </summary>
        [DllImport("iisuSDK.dll")]
        public static extern ErrorC SkDevice_getParameterCount(IntPtr device, out int count);

		[DllImport("iisuSDK.dll", EntryPoint = "SkDevice_getParameterName", CallingConvention = CallingConvention.StdCall)]
		static extern ErrorC SkDevice_getParameterName1(IntPtr device, int index, IntPtr name);
		public static ErrorC SkDevice_getParameterName(IntPtr device, int index, out string name)
        {
			IntPtr namePtr = SkStringFunctions.iisu_createString();
			ErrorC rc = SkDevice_getParameterName1(device, index, namePtr);
            name = SkStringFunctions.SkString_ptr(namePtr);
			SkStringFunctions.iisu_destroyString(namePtr);
            return rc;
       }


		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern ErrorC SkDevice_getParameterType(IntPtr device, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Iisu.PInvoke.Interop.SkStringMarshaller" )] string path, out TypeInfoC typeInfo );

		/// <summary>
		/// metainfo receives a native pointer for the given data path; nothing is copied on the
		/// managed side.
		/// </summary>
		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern ErrorC SkDevice_getMetaInfo(IntPtr device, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Iisu.PInvoke.Interop.SkStringMarshaller" )] string dataPath, out IntPtr metainfo );

		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern ErrorC SkDevice_getAttributes(IntPtr device, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Iisu.PInvoke.Interop.SkStringMarshaller" )] string dataPath, out uint attributes );

		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern ErrorC SkDevice_start(IntPtr device);

		/// <summary>
		/// waitForStopped is passed as a 4-byte BOOL, like every other boolean flag in this class.
		/// </summary>
		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern ErrorC SkDevice_stop(IntPtr device, [MarshalAs(UnmanagedType.Bool)] bool waitForStopped);

		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern ErrorC SkDevice_getStatus(IntPtr device, out DeviceStatus status);

		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern ErrorC SkDevice_getFrameId(IntPtr device, out int frameID);

		/// <summary>
		/// This class holds no state, so any frame state between the update, lock and release calls
		/// lives in the native device.
		/// </summary>
		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern ErrorC SkDevice_updateFrame(IntPtr device, [MarshalAs(UnmanagedType.Bool)] bool waitForNewFrame);

		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern ErrorC SkDevice_releaseFrame(IntPtr device);

		[DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern ErrorC SkDevice_lockFrame(IntPtr device);

	}
}

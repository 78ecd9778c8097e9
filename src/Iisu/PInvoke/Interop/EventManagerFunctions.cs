/*
 * Declares stdcall entry points in iisuSDK.dll for querying an event manager by handle: event
 * count, names, types, meta info and attributes, plus registering and unregistering
 * function-pointer listeners. Every call reports status through an ErrorC result, with its data in
 * out parameters. Event-name arguments are marshalled through SkStringMarshaller. The name lookup
 * by index is private; a public overload of the same name creates a native string handle, passes
 * it to be filled, copies it into a managed string and destroys it.
 */
using System;
using System.Runtime.InteropServices;


namespace Iisu.PInvoke.Interop
{
    /// <exclude/>
    internal static class EventManagerFunctions
    {

        [DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern ErrorC SkEventManager_getEventCount(IntPtr manager, out int count);

        /// <summary>
        /// Private because the caller must supply a native string handle for the result; the public
        /// wrapper below manages that handle.
        /// </summary>
        [DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern ErrorC SkEventManager_getEventName(IntPtr manager, uint index, IntPtr name);

        [DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern ErrorC SkEventManager_getEventType(IntPtr manager, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(SkStringMarshaller))] String name, out FunctionTypeInfoC type);

        [DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern ErrorC SkEventManager_registerCDeclEventListener(IntPtr manager, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(SkStringMarshaller))] String eventName, IntPtr function, FunctionTypeInfoC type);

        [DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern ErrorC SkEventManager_unregisterCDeclEventListener(IntPtr manager, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(SkStringMarshaller))] String eventName, IntPtr function, FunctionTypeInfoC type);

        [DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern ErrorC SkEventManager_getMetaInfo(IntPtr manager, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(SkStringMarshaller))] String eventName, out IntPtr metainfo);

        [DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern ErrorC SkEventManager_getAttributes(IntPtr manager, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(SkStringMarshaller))] String eventName, out uint attributes);


        #region C# wrappers

        /// <summary>
        /// The name is copied into a managed string, then the native string is destroyed.
        /// </summary>
        public static ErrorC SkEventManager_getEventName(IntPtr manager, uint index, out String name)
        {
            // The handle exists only for this call; the name is copied out before the handle is
            // destroyed.
            IntPtr namePtr = SkStringFunctions.iisu_createString();
            ErrorC returnValue = SkEventManager_getEventName(manager, index, namePtr);
            name = SkStringFunctions.SkString_ptr(namePtr);
            // This runs whatever ErrorC the native call returned, since nothing checks the result
            // before this point.
            SkStringFunctions.iisu_destroyString(namePtr);
            return returnValue;
        }

        #endregion
    }
}

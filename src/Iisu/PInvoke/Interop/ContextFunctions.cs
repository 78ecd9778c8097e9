/*
 * P/Invoke entry points in iisuSDK.dll for a native context: creating, registering and destroying
 * handles, flushing logs and finalizing. Each call takes the context as an IntPtr and returns an
 * ErrorC status, and created handles come back through out IntPtr parameters.
 */
using System;
using System.Runtime.InteropServices;
using Iisu;
using Iisu.PInvoke;

namespace Iisu.PInvoke.Interop
{
    internal static class ContextFunctions
    {
        /* automatically generated */
        [DllImport("iisuSDK.dll")]
        public static extern ErrorC  SkContext_createHandle(IntPtr  context, [MarshalAs( UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(HandleConfigurationMarshaller))]  HandleConfigurationImpl iisuHandleConfig, out  IntPtr  h);
        /// <summary>
        /// Unlike SkContext_createHandle, which marshals a HandleConfigurationImpl through
        /// HandleConfigurationMarshaller, this takes the configurator as a raw pointer.
        /// </summary>
        [DllImport("iisuSDK.dll")]
        public static extern ErrorC  SkContext_createHandleFromConfig(IntPtr  context, IntPtr  configurator, out  IntPtr  handle);
        [DllImport("iisuSDK.dll")]
        public static extern ErrorC  SkContext_destroyHandle(IntPtr  context, IntPtr  handle);
        [DllImport("iisuSDK.dll")]
        public static extern  ErrorC  SkContext_destroyHandleAndFreeLibrary(IntPtr  context, IntPtr  handle);
        [DllImport("iisuSDK.dll")]
        public static extern ErrorC  SkContext_flushLogs(IntPtr  context);
        [DllImport("iisuSDK.dll")]
        public static extern ErrorC  SkContext_finalize(IntPtr  context);
        [DllImport("iisuSDK.dll")]
        public static extern ErrorC  SkContext_registerHandle(IntPtr  context, IntPtr  handle);
    }
}

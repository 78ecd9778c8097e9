/*
 * Declares P/Invoke bindings to the SDK command manager: counting and naming commands, looking up
 * a command's type and attributes, sending it with packed parameters, and collecting its return
 * value by waiting or polling with the caller id that sending produced. Each call returns an
 * ErrorC status. Most command names go through SkStringMarshaller; sendCommand takes a raw pointer
 * instead, and name retrieval fills a native SkString.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using Iisu.Data;

namespace Iisu.PInvoke.Interop
{
    static class CommandManagerFunctions
    {
        [DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public extern static ErrorC SkCommandManager_getCommandCount(IntPtr manager, out Int32 count);

        /// <summary>
        /// The raw entry point is private and renamed so the public wrapper below can keep the
        /// native name while offering an out string.
        /// </summary>
        [DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "SkCommandManager_getCommandName")]
        static extern ErrorC SkCommandManager_getCommandName1(IntPtr manager, int index, IntPtr skString);

        /// <summary>
        /// Creates a native string, lets the SDK fill it, copies its text out and destroys it; name
        /// is set from the container even when res reports an error, so check res before trusting
        /// name.
        /// </summary>
        public static ErrorC SkCommandManager_getCommandName(IntPtr manager, int index, out string name)
        {
            IntPtr strContainerPtr = SkStringFunctions.iisu_createString();

            ErrorC res = SkCommandManager_getCommandName1(manager, index, strContainerPtr);

            name = SkStringFunctions.SkString_ptr(strContainerPtr);
            SkStringFunctions.iisu_destroyString(strContainerPtr);

            return res;
        }

        [DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public extern static ErrorC SkCommandManager_getCommandType(IntPtr manager, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Iisu.PInvoke.Interop.SkStringMarshaller")] string name, out FunctionTypeInfoC typeInfo);

        [DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public extern static ErrorC SkCommandManager_sendCommand(IntPtr manager, IntPtr commandname, FunctionTypeInfoC typeInfo, IntPtr parameters, [MarshalAs(UnmanagedType.Bool)]bool dropReturn, out UInt64 commandCallerId);

        /// <summary>
        /// The caller id is passed by reference, so the native call can change the value the caller
        /// holds.
        /// </summary>
        [DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public extern static ErrorC SkCommandManager_waitForReturnValue(IntPtr manager, TypeInfoC typeInfo, ref UInt64 commandCallerId, IntPtr returnValue);

        /// <summary>
        /// Lets a caller poll for completion and then fetch with tryGetReturnValue instead of
        /// blocking in waitForReturnValue.
        /// </summary>
        [DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public extern static ErrorC SkCommandManager_isReturnValueReady(IntPtr manager, UInt64 commandCallerId, [MarshalAs(UnmanagedType.Bool)] out bool isReady);

        [DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public extern static ErrorC SkCommandManager_tryGetReturnValue(
            IntPtr manager,
            TypeInfoC typeInfo,
            ref UInt64 commandCallerId,
            IntPtr returnValue);

        [DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public extern static ErrorC SkCommandManager_getMetaInfo(IntPtr manager, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Iisu.PInvoke.Interop.SkStringMarshaller")] string commandName, out IntPtr metainfo);


        [DllImport("iisuSDK.dll", CallingConvention = CallingConvention.StdCall)]
        public extern static ErrorC SkCommandManager_getAttributes(IntPtr manager, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Iisu.PInvoke.Interop.SkStringMarshaller")] string commandName, out uint attributes);
    }
}

/*
 * Custom marshaller that turns a managed handle configuration into a native block and back. Going
 * out, each of the six text settings becomes a native string object whose contents are copied by
 * value into the block. The object's pointer is also kept in the block, so CleanUpNativeData can
 * destroy all six objects and then free the block. Coming back, the text is read from the embedded
 * copies into a new managed configuration. The runtime gets the single instance through
 * GetInstance and is expected to call CleanUpNativeData on each block it produced.
 */
using System;
using System.Runtime.InteropServices;
using Iisu.PInvoke;
using Iisu.PInvoke.Interop;

namespace Iisu.PInvoke
{
    internal class HandleConfigurationMarshaller : ICustomMarshaler
    {
        /// <summary>
        /// Field order and types set the layout the native side reads: the embedded strings and
        /// flags first, then the six pointers that CleanUpNativeData destroys.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct HandleConfigurationStruct
        {
            /// <summary>
            /// I1 marshals the flag as a single byte instead of the default four-byte Windows BOOL.
            /// </summary>
            [MarshalAs(UnmanagedType.I1)]
            public bool IsLocal;

            public SkStringCpp RemoteIP;

            public int RemotePort;

            public SkStringCpp ConfigFileName;

            public SkStringCpp IisuBinDir;

            public SkStringCpp ParamSettingFile;

            public SkStringCpp LayersToLoad;

            [MarshalAs(UnmanagedType.I1)]
            public bool LogToStdout;
            
            public SkStringCpp LogFileName;

            public IntPtr skstrPtrRemoteIP;

            public IntPtr skstrPtrConfigFileName;

            public IntPtr skstrPtrIisuBinDir;

            public IntPtr skstrPtrParamSettingFile;

            public IntPtr skstrPtrLayersToLoad;

            public IntPtr skstrPtrLogFileName;

        }

        /// <summary>
        /// Lazily created single instance; the cookie argument is ignored.
        /// </summary>
        private static HandleConfigurationMarshaller marshaler = null;
        public static ICustomMarshaler GetInstance(string cookie)
        {
            if (marshaler == null)
                marshaler = new HandleConfigurationMarshaller();

            return marshaler;
        }

        /// <summary>
        /// Marshalling allocates nothing on the managed side, so there is nothing to release here.
        /// </summary>
        public void CleanUpManagedData(object ManagedObj)
        {
        }

        public void CleanUpNativeData(IntPtr pNativeData)
        {
            // A zero pointer is what MarshalManagedToNative returns for a null configuration, so
            // there is nothing to free.
            if (pNativeData == IntPtr.Zero)
            {
                return;
            }

            // The pointer fields read back here are the string objects created during marshalling;
            // they are destroyed before the block is freed, because freeing the block first would
            // lose the pointers.
            HandleConfigurationStruct structure = (HandleConfigurationStruct)Marshal.PtrToStructure(pNativeData, typeof(HandleConfigurationStruct));

            SkStringFunctions.iisu_destroyString(structure.skstrPtrConfigFileName);
            SkStringFunctions.iisu_destroyString(structure.skstrPtrIisuBinDir);
            SkStringFunctions.iisu_destroyString(structure.skstrPtrLayersToLoad);
            SkStringFunctions.iisu_destroyString(structure.skstrPtrLogFileName);
            SkStringFunctions.iisu_destroyString(structure.skstrPtrParamSettingFile);
            SkStringFunctions.iisu_destroyString(structure.skstrPtrRemoteIP);

            Marshal.FreeHGlobal(pNativeData);
        }

        public int GetNativeDataSize()
        {
            // -1 is the value ICustomMarshaler uses for a type that is not marshalled as a value
            // type.
            return -1;
        }

        public IntPtr MarshalManagedToNative(object ManagedObj)
        {
            // A null configuration is passed as a zero pointer; a configuration with any null text
            // property throws NullReferenceException at that property's Length.
            if (ManagedObj == null)
                return IntPtr.Zero;

            HandleConfigurationImpl impl = (HandleConfigurationImpl)ManagedObj;
            HandleConfigurationStruct structure = new HandleConfigurationStruct();

            structure.RemotePort = impl.RemotePort;
            structure.IsLocal = impl.IsLocal;
            structure.LogToStdout = impl.LogToStdout;

            // The code creates the native string, copies the managed text into it and copies the
            // object's bytes into the struct by value, then keeps the object pointer for cleanup;
            // the next five blocks repeat this for the other settings.
            IntPtr sktrPtrRemoteIP = SkStringFunctions.iisu_createString();
            SkStringFunctions.SkString_copyFrom(sktrPtrRemoteIP, impl.RemoteIP, impl.RemoteIP.Length);
            SkStringCpp skstrRemoteIP = (SkStringCpp)Marshal.PtrToStructure(sktrPtrRemoteIP, typeof(SkStringCpp));
            structure.RemoteIP = skstrRemoteIP;
            structure.skstrPtrRemoteIP = sktrPtrRemoteIP;

            IntPtr sktrPtrConfigFileName = SkStringFunctions.iisu_createString();
            SkStringFunctions.SkString_copyFrom(sktrPtrConfigFileName, impl.ConfigFileName, impl.ConfigFileName.Length);
            SkStringCpp skstrConfigFileName = (SkStringCpp)Marshal.PtrToStructure(sktrPtrConfigFileName, typeof(SkStringCpp));
            structure.ConfigFileName = skstrConfigFileName;
            structure.skstrPtrConfigFileName = sktrPtrConfigFileName;

            IntPtr sktrPtrIisuBinDir = SkStringFunctions.iisu_createString();
            SkStringFunctions.SkString_copyFrom(sktrPtrIisuBinDir, impl.IisuBinDir, impl.IisuBinDir.Length);
            SkStringCpp skstrIisuBinDir = (SkStringCpp)Marshal.PtrToStructure(sktrPtrIisuBinDir, typeof(SkStringCpp));
            structure.IisuBinDir = skstrIisuBinDir;
            structure.skstrPtrIisuBinDir = sktrPtrIisuBinDir;

            IntPtr sktrPtrParamSettingFile = SkStringFunctions.iisu_createString();
            SkStringFunctions.SkString_copyFrom(sktrPtrParamSettingFile, impl.ParamSettingFile, impl.ParamSettingFile.Length);
            SkStringCpp skstrParamSettingFile = (SkStringCpp)Marshal.PtrToStructure(sktrPtrParamSettingFile, typeof(SkStringCpp));
            structure.ParamSettingFile = skstrParamSettingFile;
            structure.skstrPtrParamSettingFile = sktrPtrParamSettingFile;


            IntPtr sktrPtrLayersToLoad = SkStringFunctions.iisu_createString();
            SkStringFunctions.SkString_copyFrom(sktrPtrLayersToLoad, impl.LayersToLoad, impl.LayersToLoad.Length);
            SkStringCpp skstrLayersToLoad = (SkStringCpp)Marshal.PtrToStructure(sktrPtrLayersToLoad, typeof(SkStringCpp));
            structure.LayersToLoad = skstrLayersToLoad;
            structure.skstrPtrLayersToLoad = sktrPtrLayersToLoad;


            IntPtr sktrPtrLogFileName = SkStringFunctions.iisu_createString();
            SkStringFunctions.SkString_copyFrom(sktrPtrLogFileName, impl.LogFileName, impl.LogFileName.Length);
            SkStringCpp skstrLogFileName = (SkStringCpp)Marshal.PtrToStructure(sktrPtrLogFileName, typeof(SkStringCpp));
            structure.LogFileName = skstrLogFileName;
            structure.skstrPtrLogFileName = sktrPtrLogFileName;

            // The block is sized from the struct and freshly allocated, so StructureToPtr is told
            // there is no old content to delete; CleanUpNativeData later frees it with
            // FreeHGlobal.
            IntPtr handleConfigIntPtr = Marshal.AllocHGlobal(Marshal.SizeOf(structure));
            Marshal.StructureToPtr(structure, handleConfigIntPtr, false);
            return handleConfigIntPtr;
        }

        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            if ( pNativeData == IntPtr.Zero)
                return null;

            // The result is a new configuration built from the block; neither the block nor its
            // string objects are freed here.
            HandleConfigurationStruct structure = (HandleConfigurationStruct)Marshal.PtrToStructure(pNativeData, typeof(HandleConfigurationStruct));

            HandleConfigurationImpl impl = new HandleConfigurationImpl();
            impl.IsLocal = structure.IsLocal;
            impl.RemotePort = structure.RemotePort;
            impl.LogToStdout = structure.LogToStdout;

            // The text comes from the embedded copy's character pointer, and the copy is then
            // written back over the separate string object, so that object matches what the native
            // side left in the embedded string before it is destroyed.
            impl.RemoteIP = Marshal.PtrToStringAnsi(structure.RemoteIP.ptr);
            Marshal.StructureToPtr(structure.RemoteIP, structure.skstrPtrRemoteIP, false);
            
            impl.ConfigFileName = Marshal.PtrToStringAnsi(structure.ConfigFileName.ptr);
            Marshal.StructureToPtr(structure.ConfigFileName, structure.skstrPtrConfigFileName, false);
            
            impl.IisuBinDir = Marshal.PtrToStringAnsi(structure.IisuBinDir.ptr);
            Marshal.StructureToPtr(structure.IisuBinDir, structure.skstrPtrIisuBinDir, false);

            impl.ParamSettingFile = Marshal.PtrToStringAnsi(structure.ParamSettingFile.ptr);
            Marshal.StructureToPtr(structure.ParamSettingFile, structure.skstrPtrParamSettingFile, false);
            
            impl.LayersToLoad = Marshal.PtrToStringAnsi(structure.LayersToLoad.ptr);
            Marshal.StructureToPtr(structure.LayersToLoad, structure.skstrPtrLayersToLoad, false);

            impl.LogFileName = Marshal.PtrToStringAnsi(structure.LogFileName.ptr);
            Marshal.StructureToPtr(structure.LogFileName, structure.skstrPtrLogFileName, false);

            return impl;
        }
    }
}

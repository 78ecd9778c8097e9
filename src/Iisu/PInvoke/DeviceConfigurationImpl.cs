/*
 * Holds the options for opening a device and converts them to and from a native struct.
 * DeviceConfigurationImpl is a settings holder with defaults; DeviceConfigurationMarshaller, used
 * as a custom marshaler, copies its flags into a sequential struct, creates two native SkString
 * objects for the movie path and camera name, and stores both a copy of each SkString and the
 * pointer to it in unmanaged memory. Marshalling back builds a new settings object from that
 * struct, and CleanUpNativeData destroys both strings and frees the block, so each
 * MarshalManagedToNative result needs that cleanup.
 */
using System;
using System.Runtime.InteropServices;
using Iisu.PInvoke.Interop;

namespace Iisu.PInvoke
{
    class DeviceConfigurationImpl : IDeviceConfiguration
    {
        bool _IsAsynchronous;
        bool _StartServer;
        bool _NeedExtraBuffer;
        string _MoviePath;
        string _CameraName;

        /// <summary>
        /// Strings start empty rather than null because MarshalManagedToNative reads
        /// MoviePath.Length and CameraName.Length, which throw on null.
        /// </summary>
        public DeviceConfigurationImpl()
        {
            IsAsynchronous = true;
            StartServer = false;
            NeedExtraBuffer = false;
            MoviePath = "";
            CameraName = "";
        }
                
        #region IIisuDeviceConfiguration Members

        public bool IsAsynchronous
        {
            get
            {
                return _IsAsynchronous;
            }
            set
            {
                _IsAsynchronous = value;
            }
        }

        public bool StartServer
        {
            get
            {
                return _StartServer;
            }
            set
            {
                _StartServer = value;
            }
        }
        
        public bool NeedExtraBuffer
        {
            get
            {
                return _NeedExtraBuffer;
            }
            set
            {
                _NeedExtraBuffer = value;
            }
        }

        public string MoviePath
        {
            get
            {
                return _MoviePath;
            }
            set
            {
                _MoviePath = value;
            }
        }

        public string CameraName
        {
            get
            {
                return _CameraName;
            }
            set
            {
                _CameraName = value;
            }
        }

        #endregion
    }

    class DeviceConfigurationMarshaller : ICustomMarshaler
    {
        /// <summary>
        /// One shared instance, created on the first GetInstance call; the cookie argument is
        /// ignored.
        /// </summary>
        static DeviceConfigurationMarshaller marshaler;

        public static ICustomMarshaler GetInstance(string cookie)
        {
            if (marshaler == null)
            {
                marshaler = new DeviceConfigurationMarshaller();
            }

            return marshaler;
        }

        /// <summary>
        /// Field order and the I1 booleans fix the native layout, each bool taking one byte. Each
        /// string appears twice: as a by-value SkStringCpp copy and as the pointer to the SkString
        /// it came from, which cleanup needs to destroy the original.
        /// </summary>
        struct DeviceConfigurationStruct
        {
            [MarshalAs(UnmanagedType.I1)]
            public Boolean IsAsynchronous;

            [MarshalAs(UnmanagedType.I1)]
            public Boolean StartServer;

            [MarshalAs(UnmanagedType.I1)]
            public Boolean NeedExtraBuffer;
            
            public SkStringCpp MoviePath;
            public SkStringCpp CameraName;

            public IntPtr skstrPtr;
            public IntPtr skstrPtrCamera;
        }

        public void CleanUpManagedData(object ManagedObj)
        {
        }

        public void CleanUpNativeData(IntPtr pNativeData)
        {
            if (pNativeData == IntPtr.Zero)
            {
                return;
            }

            // The struct is read back only to reach the two SkString pointers, which must be
            // destroyed before the block holding them is freed.
            DeviceConfigurationStruct tNative = (DeviceConfigurationStruct)Marshal.PtrToStructure(pNativeData, typeof(DeviceConfigurationStruct));
            SkStringFunctions.iisu_destroyString(tNative.skstrPtr);
            SkStringFunctions.iisu_destroyString(tNative.skstrPtrCamera);

            Marshal.FreeHGlobal(pNativeData);
        }

        public int GetNativeDataSize()
        {
            // Not needed as we have HGlobal allocated memory (used by the runtime to determine the length)
            return -1;
        }

        public IntPtr MarshalManagedToNative(object ManagedObj)
        {
            // A null object maps to a null pointer, which both CleanUpNativeData and
            // MarshalNativeToManaged treat as nothing to do.
            if (ManagedObj == null)
            {
                return IntPtr.Zero;
            }

            // The cast means only DeviceConfigurationImpl instances can be marshalled; any other
            // IDeviceConfiguration throws InvalidCastException.
            DeviceConfigurationImpl deviceConfig = (DeviceConfigurationImpl)ManagedObj;

            DeviceConfigurationStruct native = new DeviceConfigurationStruct();
            native.IsAsynchronous = deviceConfig.IsAsynchronous;
            native.NeedExtraBuffer = deviceConfig.NeedExtraBuffer;
            native.StartServer = deviceConfig.StartServer;

            IntPtr skstr = SkStringFunctions.iisu_createString();
            // The length passed is the managed character count from Length.
            SkStringFunctions.SkString_copyFrom(skstr, deviceConfig.MoviePath, deviceConfig.MoviePath.Length);
            // Takes a by-value snapshot of the native string's fields; the pointer is kept
            // alongside so the native object itself can be destroyed later.
            SkStringCpp skmoviePath = (SkStringCpp)Marshal.PtrToStructure(skstr, typeof(SkStringCpp));
            native.MoviePath = skmoviePath;
            native.skstrPtr = skstr;

            IntPtr skstrCamera = SkStringFunctions.iisu_createString();
            SkStringFunctions.SkString_copyFrom(skstrCamera, deviceConfig.CameraName, deviceConfig.CameraName.Length);
            SkStringCpp skcameraname = (SkStringCpp)Marshal.PtrToStructure(skstrCamera, typeof(SkStringCpp));
            native.CameraName = skcameraname;
            native.skstrPtrCamera = skstrCamera;

            // we have no control on when the marshaler will release the native pointer so allocate global memory
            IntPtr ptrNative = Marshal.AllocHGlobal(Marshal.SizeOf(native));
            // fDeleteOld is false because the freshly allocated block holds no earlier struct to
            // release.
            Marshal.StructureToPtr(native, ptrNative, false);
            
            return ptrNative;
        }

        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            if (pNativeData == IntPtr.Zero)
            {
                return null;
            }

            DeviceConfigurationStruct tNative = (DeviceConfigurationStruct)Marshal.PtrToStructure(pNativeData, typeof(DeviceConfigurationStruct));
            DeviceConfigurationImpl deviceConfig = new DeviceConfigurationImpl();
            deviceConfig.IsAsynchronous = tNative.IsAsynchronous;
            deviceConfig.NeedExtraBuffer = tNative.NeedExtraBuffer;
            deviceConfig.StartServer = tNative.StartServer;

            // The text is read as ANSI from the ptr field of the embedded copy, not from the
            // separate SkString object.
            deviceConfig.MoviePath = Marshal.PtrToStringAnsi(tNative.MoviePath.ptr);
            // Writes the copy back into the SkString it was taken from, so the object
            // CleanUpNativeData later destroys holds the same fields as the copy the native side
            // saw.
            Marshal.StructureToPtr(tNative.MoviePath, tNative.skstrPtr, false);

            deviceConfig.CameraName = Marshal.PtrToStringAnsi(tNative.CameraName.ptr);
            Marshal.StructureToPtr(tNative.CameraName, tNative.skstrPtrCamera, false);

            return deviceConfig;
        }
    }
}

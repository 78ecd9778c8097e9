using System;
using Iisu.PInvoke;
using Iisu.PInvoke.Interop;
using Iisu.Properties;
using System.Runtime.InteropServices;
using Iisu.Pins;

namespace Iisu.PInvoke
{
    /// <summary>
    /// Typed view of one device parameter; the path is resolved and registered once, and every read
    /// or write goes through the stored id.
    /// </summary>
    class ParameterHandleImpl<T> : IParameterHandle<T>
    {
        public ParameterHandleImpl(DeviceImpl device, string path)
        {
            _device = device;
            Path = path;

            // Type info must be fetched before registering, because registration takes it as an
            // argument.
            _typeInfo = _device.GetParameterTypeInfo(Path);
            _parameterId = _device.RegisterParameter(Path, _typeInfo);
        }

        readonly DeviceImpl _device;
        readonly int _parameterId;
        readonly TypeInfoC _typeInfo;

        public T Value
        {
            get
            {
                Type t = typeof(T);

                // T equal to String or object takes this branch, since both accept a String.
                if (t.IsAssignableFrom(typeof(String)))
                {
                    // The native call writes into an SDK-owned string buffer, so it is created
                    // here and destroyed in finally even when the read throws.
                    IntPtr data = SkStringFunctions.iisu_createString();
                    try
                    {
                        _device.GetParameter(_parameterId, _typeInfo, data);
                        return (T)(object)SkStringFunctions.SkString_ptr(data);
                    }
                    finally
                    {
                        SkStringFunctions.iisu_destroyString(data);
                    }
                }
                else if (t.IsAssignableFrom(typeof(Boolean)))
                {
                    Boolean result;

                    // The SDK exchanges booleans as 32-bit ints, so four bytes are read rather
                    // than the one-byte managed bool.
                    int sizeOfBool = Marshal.SizeOf(typeof(Int32));
                    IntPtr boolData = Marshal.AllocHGlobal(sizeOfBool);
                    try
                    {
                        _device.GetParameter(_parameterId, _typeInfo, boolData);
                        int res = (int)Marshal.PtrToStructure(boolData, typeof(int));
                        // Only the low byte is tested, so 0x100 reads as false and 0x01 as true.
                        result = ((res & 0xff) != 0);
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(boolData);
                    }
                    return (T)(object)result;
                }
                //Else it is considered as a structure
                else if (t.IsValueType)
                {
                    int size = Marshal.SizeOf(typeof(T));
                    IntPtr data = Marshal.AllocHGlobal(size);
                    try
                    {
                        _device.GetParameter(_parameterId, _typeInfo, data);
                        return (T)Marshal.PtrToStructure(data, typeof(T));
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(data);
                    }
                }
                    
                //Else: unhandle types
                else
                {
                    string message = "type '" + t + "' is not supported";
                    throw new NotSupportedException(message);
                }
            }
            set
            {
                Type t = typeof(T);

                if (t.IsAssignableFrom(typeof(String)))
                {
                    IntPtr data = SkStringFunctions.iisu_createString();
                    try
                    {
                        // The length passed includes the terminating NUL, so "abc" sends 4; a null
                        // value throws here before anything reaches the device.
                        int size = ((String)(object)value).Length + 1;//+1 for final '\0'
                        SkStringFunctions.SkString_copyFrom(data, (String)(object)value, size);
                        _device.SetParameter(_parameterId, _typeInfo, data);
                    }
                    finally
                    {
                        SkStringFunctions.iisu_destroyString(data);
                    }
                }
                else if (t.IsAssignableFrom(typeof(Boolean)))
                {
                    // true is sent as 1 and false as 0, as a full int.
                    int val  = ((Boolean)(object)value) ? 1 : 0; //Booleans have a size of 8bit but we have to deal with them as int of 32 bits : SDK only accepts int
                    
                    int size = Marshal.SizeOf(typeof(int));
                    IntPtr data = Marshal.AllocHGlobal(size);
                    try
                    {
                        Marshal.StructureToPtr(val, data, false);
                        _device.SetParameter(_parameterId, _typeInfo, data);
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(data);
                    }
                }
                //Else it is considered as a structure
                else if (t.IsValueType)
                {
                    int size = Marshal.SizeOf(typeof(T));
                    IntPtr data = Marshal.AllocHGlobal(size);
                    try
                    {
                        // fDeleteOld is false because the buffer is fresh, uninitialised memory
                        // with nothing to release.
                        Marshal.StructureToPtr(value, data, false);
                        _device.SetParameter(_parameterId, _typeInfo, data);
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(data);
                    }
                }

                //Else : unhandle types
                else
                {
                    string message = "type '" + t + "' is not supported";
                    throw new NotSupportedException(message);
                }

            }
        }

        /// <summary>
        /// Every parameter reached through this handle reports itself editable.
        /// </summary>
        public bool Editable
        {
            get
            {
                return true;
            }
        }

        public string Path
        {
            get;
            private set;
        }

        public override string ToString()
        {
            // Formatting reads Value, so ToString makes a native call and throws for unsupported
            // T.
            return String.Format("[ParameterHandleImpl] Path:\"{0}\" Value:{1}", Path, Value);
        }
    }
}

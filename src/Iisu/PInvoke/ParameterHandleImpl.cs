/*
 * Typed read and write access to one device parameter, identified by its path. The constructor
 * asks the device for the parameter's type information, which also checks that the path exists,
 * and then registers the path to get a numeric id. Every later get or set passes that id and the
 * type information back to the device. Value picks a marshalling route from T on each access: a
 * native string object for strings, a four-byte int for booleans, and raw struct memory for other
 * value types.
 */
using System;
using System.Runtime.InteropServices;
using Iisu.PInvoke.Interop;

namespace Iisu.PInvoke
{
	/// <summary>
	/// Implementation class for IParameterHandle that just encapsulates
	/// parameter handling functions of Device for one particular parameter.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	internal class ParameterHandleImpl<T> : IParameterHandle<T>
	{
		private readonly DeviceImpl _device;
		private readonly int _parameterId;
		private readonly TypeInfoC _typeInfo;

		public ParameterHandleImpl(DeviceImpl device, string path)
		{
			_device = device;
			Path = path;

			// Check the existence of the path and get the associated parameter type info.
			_typeInfo = _device.GetParameterTypeInfo(Path);

			// Register the parameter path between C++ and C#.
			_parameterId = _device.RegisterParameter(Path, _typeInfo);
		}

		public T Value
		{
			get
			{
				Type type = typeof(T);

				// String.
				if (type.IsAssignableFrom(typeof(string)))
				{
					// The managed copy is taken before the finally block destroys the native
					// string.
					IntPtr stringPtr = SkStringFunctions.iisu_createString();
					try
					{
						_device.GetParameter(_parameterId, _typeInfo, stringPtr);
						string str = SkStringFunctions.SkString_ptr(stringPtr);
						return (T)(object)str;
					}
					finally
					{
						SkStringFunctions.iisu_destroyString(stringPtr);
					}
				}
				// Boolean.
				if (type.IsAssignableFrom(typeof(bool)))
				{
					int boolSize = Marshal.SizeOf(typeof(int));
					IntPtr boolIntPtr = Marshal.AllocHGlobal(boolSize);
					try
					{
						_device.GetParameter(_parameterId, _typeInfo, boolIntPtr);
						int boolInt = (int)(Marshal.PtrToStructure(boolIntPtr, typeof(int)));
						// Only the lowest byte decides the result: a stored 0x01 reads true and
						// 0x0100 reads false.
						bool res = 0 != (boolInt & 0x000000FF);
						return (T)(object)res;
					}
					finally
					{
						Marshal.FreeHGlobal(boolIntPtr);
					}
				}
             
				// Value type (struct)
				if (type.IsValueType)
				{
					int size = Marshal.SizeOf(typeof(T));
					IntPtr structPtr = Marshal.AllocHGlobal(size);
					try
					{
						_device.GetParameter(_parameterId, _typeInfo, structPtr);
						return (T)Marshal.PtrToStructure(structPtr, typeof(T));
					}
					finally
					{
						Marshal.FreeHGlobal(structPtr);
					}
				}

				// Other type not handled.
				throw new NotSupportedException("type '" + type + "' is not supported");
			}
			set
			{
				Type type = typeof(T);

				// String.
				if (type.IsAssignableFrom(typeof(string)))
				{
					IntPtr stringPtr = SkStringFunctions.iisu_createString();
					try
					{
						// The length counts the terminating character too, so "abc" is sent with
						// length 4; a null value throws NullReferenceException here, and the
						// finally block still destroys the native string.
						SkStringFunctions.SkString_copyFrom(stringPtr, (string)(object)value, ((string)(object)value).Length + 1);
						_device.SetParameter(_parameterId, _typeInfo, stringPtr);
					}
					finally
					{
						SkStringFunctions.iisu_destroyString(stringPtr);
					}
				}
				else
				// Boolean.
				if (type.IsAssignableFrom(typeof(bool)))
				{
					// Booleans are written as a four-byte int holding exactly 0 or 1.
					int boolInt = ((bool)(object)value == false) ? 0x00000000 : 0x00000001;
					int boolSize = Marshal.SizeOf(typeof(int));
					IntPtr boolPtr = Marshal.AllocHGlobal(boolSize);
					try
					{
						Marshal.StructureToPtr(boolInt, boolPtr, false);
						_device.SetParameter(_parameterId, _typeInfo, boolPtr);
					}
					finally
					{
						Marshal.FreeHGlobal(boolPtr);
					}
				}
				else
				// Value type (struct).
				if (type.IsValueType)
				{
					int size = Marshal.SizeOf(typeof(T));
					IntPtr structPtr = Marshal.AllocHGlobal(size);
					try
					{
						Marshal.StructureToPtr(value, structPtr, false);
						_device.SetParameter(_parameterId, _typeInfo, structPtr);
					}
					finally
					{
						Marshal.FreeHGlobal(structPtr);
					}
				}
				else
				{
					// Other types not handled.
					throw new NotSupportedException("type '" + type + "' is not supported");
				}
			}
		}

		public bool Editable
		{
			get { return true; }
		}
 
		public string Path { get; private set; }

		public override string ToString()
		{
			// Reading Value here makes a native get call, so printing a handle can throw the same
			// errors as a read.
			return string.Format("[ParameterHandleImpl] Path:\"{0}\" Value:{1}", Path, Value);
		}
	}
}

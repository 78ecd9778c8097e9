/*
 * Wraps a native command manager, taken from either a handle or a device, to list command names,
 * read command metadata and attributes, and send commands. Sending first checks the command's
 * native signature against the expected return type and the arguments. Each argument is turned
 * into an INativeObject by NativeDataFactory and pinned, and an array of their native addresses is
 * passed to the native send call. The holders are then unpinned and disposed whether or not the
 * send succeeds. NativeDataFactory can also build empty holders from a native type description,
 * and ConvertToManaged turns those into managed values. A holder owns its unmanaged buffer between
 * Pin and Unpin, and its native object until Dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Iisu.PInvoke.Interop;

namespace Iisu.PInvoke {
	internal class CommandManagerImpl : ICommandManager {
		/// <summary>
		/// Native command manager pointer set by either constructor; every native call in this
		/// class passes it.
		/// </summary>
		internal nint CommandManagerPtr;

		public CommandManagerImpl(HandleImpl handle) {
			// A failed lookup becomes an exception, so no instance is left with an unset pointer.
			ErrorC result = HandleFunctions.iisuHandle_getCommandManager(handle.HandlePtr, out CommandManagerPtr);
			if (!result.Success) {
				throw result.CreateException();
			}
		}

		public CommandManagerImpl(nint devicePtr) {
			ErrorC result = DeviceFunctions.SkDevice_getCommandManager(devicePtr, out CommandManagerPtr);
			if (!result.Success) {
				throw result.CreateException();
			}
		}

		/// <summary>
		/// Gets the command count, then fetches each name by index from 0 to count-1, so the list
		/// follows native index order; a count of zero gives an empty list.
		/// </summary>
		public List<string> GetCommandsNameCollection() {
			List<string> commandNameList = new List<string>();
			int numberOfCommands;
			CommandManagerFunctions.SkCommandManager_getCommandCount(CommandManagerPtr, out numberOfCommands);
			for (int commandIndex = 0; commandIndex < numberOfCommands; commandIndex++) {
				string commandName;
				CommandManagerFunctions.SkCommandManager_getCommandName(CommandManagerPtr, commandIndex, out commandName);
				commandNameList.Add(commandName);
			}
			return commandNameList;
		}

		/// <summary>
		/// Keeps the return value and checks that the command's native return type maps to a
		/// managed type assignable to T; the operation carries the caller ID and function type info
		/// produced by the send.
		/// </summary>
		public ICommandManagerOperation<T> SendCommand<T>(string command, params object[] parameters) {
			SendCommandInternal(command, false, typeof(T), out ulong commandCallerID, out FunctionTypeInfoC functionTypeInfo, parameters);
			ICommandManagerOperation<T> commandManagerOperation = new CommandManagerOperationImp<T>(this, commandCallerID, functionTypeInfo);

			return commandManagerOperation;
		}

		/// <summary>
		/// Passing dropReturn as true skips the return-type check, and the caller ID is discarded.
		/// </summary>
		public void SendCommand(string command, params object[] parameters) {
			SendCommandInternal(command, true, typeof(void), out ulong commandCallerID, out FunctionTypeInfoC functionTypeInfo, parameters);
		}

		public IMetaInfo GetMetaInfo(string command) {
			nint metaInfoPtr;

			ErrorC result = CommandManagerFunctions.SkCommandManager_getMetaInfo(CommandManagerPtr, command, out metaInfoPtr);
			if (!result.Success) {
				throw result.CreateException();
			}

      // A successful call can still give a zero pointer, and then there is no metadata and null is
      // returned.
      if (metaInfoPtr == IntPtr.Zero) {
        return null;
      }
      
			// The native metadata is destroyed in finally right after MetaInfoImpl is built, so
			// MetaInfoImpl has to read what it needs during construction.
			try {
				return new MetaInfoImpl(metaInfoPtr);
			}
			finally {
				SkMetaInfoFunctions.iisu_destroyMetaInfo(metaInfoPtr);
			}
		}

		public IAttributes GetAttributes(string command) {
			uint attributes;

			ErrorC result = CommandManagerFunctions.SkCommandManager_getAttributes(CommandManagerPtr, command, out attributes);
			if (!result.Success) {
				throw result.CreateException();
			}

			// The raw uint flags from native code are wrapped without being changed.
			return new AttributeImpl(attributes);
		}

		/// <summary>
		/// Keeps a target object, a method and its assembly together as one entry.
		/// </summary>
		internal class MethodData {
			public readonly object Obj;
			public readonly MethodInfo MethodInfo;
			public Assembly Assembly;

			public MethodData(object obj, MethodInfo methodInfo, Assembly assembly) {
				Obj = obj;
				MethodInfo = methodInfo;
				Assembly = assembly;
			}
		}

		/// <summary>
		/// Type list compared by content: two lists are equal when their counts match and each
		/// position holds the same Type.
		/// </summary>
		internal class MyTypeCollection : List<Type> {
			public MyTypeCollection(IEnumerable<Type> collection) : base(collection) {
			}

			public override bool Equals(object obj) {
				MyTypeCollection mytypecoll = (MyTypeCollection) obj;
				if (mytypecoll.Count != Count) {
					return false;
				}

				for (int i = 0; i < Count; i++) {
					if (this[i] != mytypecoll[i]) {
						return false;
					}
				}

				return true;
			}

			/// <summary>
			/// XORs the element hashes, so order does not change the hash. For example,
			/// (int,string) and (string,int) hash the same but compare unequal, and duplicates
			/// cancel, so (int,int) hashes to 0.
			/// </summary>
			public override int GetHashCode() {
				int hash = 0;
				for (int i = 0; i < Count; i++) {
					hash ^= this[i].GetHashCode();
				}
				return hash;
			}

			public override string ToString() {
				StringBuilder toString = new StringBuilder();
				toString.Append("MyTypeCollection(");
				foreach (Type type in this) {
					toString.Append(type.Name);
					toString.Append(",");
				}
				toString.Append(")");
				return toString.ToString();
			}
		}

		/// <summary>
		/// Holds one native-side value. Pin returns the address native code reads or writes, Unpin
		/// must follow each Pin, and Dispose releases any native object the holder created.
		/// </summary>
		internal interface INativeObject : IDisposable {
			object Data { get; }

			object ConvertToManaged();

			nint Pin();

			void Unpin();
		}

		/// <summary>
		/// Performs the full send in order: it fetches the signature, checks the return type
		/// (unless dropped) and the argument count, converts and pins each argument, calls native
		/// send with the address array, and cleans up in finally blocks.
		/// </summary>
		private void SendCommandInternal(string command, bool dropReturn, Type expectedReturnType, out ulong commandCallerID, out FunctionTypeInfoC functionTypeInfo, params object[] parameters) {
			// Retrieve command function type and check validity
			ErrorC result = CommandManagerFunctions.SkCommandManager_getCommandType(CommandManagerPtr, command, out functionTypeInfo);
			if (!result.Success) {
				throw new DotNetIisuException("SendCommand failed because related function type info is unknown", result.CreateException());
			}

			// Retrieve command return type and check validity
			if (!dropReturn) {
				TypeInfoC funcTypeInfo = functionTypeInfo.GetReturnTypeInfo();
				// Maps the native return type to a managed type; if no mapping exists, the command
				// cannot be sent with a kept return.
				bool isReturnTypeDetermined = EventManagerImpl.ManagedDataFactory.GetRelatedManagedType(funcTypeInfo, out Type retType, EventManagerImpl.ManagedDataFactory.Origin.DotNet);

				if (!isReturnTypeDetermined) {
					throw new DotNetIisuException("SendCommand failed because type '" + funcTypeInfo.Name + "' of return value for command '" + command + "' cannot be handled");
				}

				// Uses assignability, so T = object accepts any mapped return type, while T = int
				// is rejected for a command whose mapped return is float.
				if (!expectedReturnType.IsAssignableFrom(retType)) {
					throw new DotNetIisuException("SendCommand failed because type '" + retType + "' of return value for command '" + command +
						"' was expected where type '" + expectedReturnType + "' was provided");
				}

			}

			// Check validity of number of parameters
			uint numberOfParameters = functionTypeInfo.GetNumberOfParameter();
			// The count is checked before any native allocation, so a mismatch allocates nothing.
			if (numberOfParameters != parameters.Length) {
				throw new DotNetIisuException(string.Format("SendCommand failed because the number of parameters provided ({0}) does not match what is expected ({1})", parameters.Length, numberOfParameters));
			}

			// Process input parameters
			List<INativeObject> objects = new List<INativeObject>();
			// Kept in step with objects: entry i tells the finally block whether objects[i] needs
			// Unpin.
			List<bool> pinObject = new List<bool>();
			
			// Create parameter corresponding to command name
			nint commandGenericPtr = SkStringFunctions.iisu_createString();
			// The command name goes into a native string that the outer finally destroys.
			SkStringFunctions.SkString_copyFrom(commandGenericPtr, command, command.Length);
			try {
				// Stays 0 until the native send call writes the real ID.
				commandCallerID = 0;
				List<nint> converted = new List<nint>();
				List<Type> convertedTypes = new List<Type>();
				for (uint i = 0; i < parameters.Length; i++) {
					// Check validity of this parameter
					object param = parameters[i];
				
					// Null is rejected here because the type checks below call param.GetType().
					if (null == param) {
						throw new DotNetIisuException("SendCommand() does not accept null object as command parameter");
					}
					TypeInfoC typeInfo = functionTypeInfo.GetParameterTypeInfo(i);
					Type paramType;
					// Enumeration conversion is a special case
					if (EventManagerImpl.ManagedDataFactory.IsEnumeration(typeInfo) && (param is int || param is uint || param.GetType().IsEnum)) {
						param = Convert.ToUInt32(param);
						paramType = typeof(uint);
					} else if (EventManagerImpl.ManagedDataFactory.IsEnumeration(typeInfo) && param is IEnum) {
						param = ((IEnum) param).Value;
						paramType = typeof(uint);
					} else if (!EventManagerImpl.ManagedDataFactory.GetRelatedManagedType(typeInfo, out paramType, EventManagerImpl.ManagedDataFactory.Origin.DotNet)) {
						paramType = null;
					}

					// Requires exact type equality rather than assignability, so an int passed
					// where the command takes float is rejected and no widening happens.
					if (param.GetType() != paramType) {
						throw new DotNetIisuException($"SendCommand failed to because an incompatible type '{typeInfo.Name}' for parameter ID {i} was provided where type '{paramType}' was expected");
					}

					// Only bool, basic types and string produce a holder here; any other type
					// gives null and is rejected.
					INativeObject temp = NativeDataFactory.CreateObjectFromManaged(param);
					if (temp == null) {
						throw new DotNetIisuException($"SendCommand() does not accept '{param.GetType()}' type as command parameter");
					}
					objects.Add(temp);

					// Each parameter becomes one native address, and the send call receives the
					// array of these addresses in parameter order.
					nint pinned = temp.Pin();
					converted.Add(pinned);
					pinObject.Add(true);

					convertedTypes.Add(typeof(nint));
				}

				nint[] convertedObjs = converted.ToArray();
				// Pins the address array so the GC cannot move it while native code reads it
				// through the raw pointer; the pin is freed right after the call.
				GCHandle pin = GCHandle.Alloc(convertedObjs, GCHandleType.Pinned);
				try {
					nint parameterArrayPtr = Marshal.UnsafeAddrOfPinnedArrayElement(convertedObjs, 0);
					result = CommandManagerFunctions.SkCommandManager_sendCommand(CommandManagerPtr, commandGenericPtr, functionTypeInfo, parameterArrayPtr, dropReturn, out commandCallerID);
					if (!result.Success) {
						throw result.CreateException();
					}
				}
				finally {
					pin.Free();
				}
			}
			finally {
				// Runs on success and on failure. Unpin copies back values written by native code
				// and frees the buffers, then each holder releases its native resources before the
				// command string is destroyed.
				for (int i = 0; i < objects.Count; i++) {
					if (pinObject[i]) {
						objects[i].Unpin();
					}

					objects[i].Dispose();
				}

				SkStringFunctions.iisu_destroyString(commandGenericPtr);
			}
		}

		/// <summary>
		/// Builds holders in two ways: from a managed value, for sending it, or from a native type
		/// description, giving an empty holder that native code can fill.
		/// </summary>
		internal static class NativeDataFactory {
			public static INativeObject CreateObjectFromManaged(object input) {
				if (input is bool) {
					return new BooleanObject((bool) input);
				}
				if (EventManagerImpl.ManagedDataFactory.IsBasicType(input.GetType())) {
					return new BasicObject(input);
				}
				if (input is string) {
					return new StringObject((string) input);
				}
				return null;
			}

			/// <summary>
			/// Checks cases in a fixed order: image sizer, arrays, bool (before other basic types,
			/// so it gets a one-byte holder), basic types, string, enum mapper, enumeration,
			/// result. It returns null if none match.
			/// </summary>
			private static INativeObject CreateObjectFromManagedType(Type type, TypeInfoC typeinfo) {
				if (EventManagerImpl.ManagedDataFactory.IsImageSizer(typeinfo)) {
					return new ImageSizerObject();
				}
				if (typeinfo.IsArray) {
					if (type == typeof(string[])) {
						return new StringArrayObject(typeinfo);
					}

					// Non-string arrays use ArrayValue of the element type; for example,
					// float[] gives ArrayValue<float>.
					Type constructedClass = typeof(ArrayValue<>).MakeGenericType(type.GetElementType());
					return (INativeObject) Activator.CreateInstance(constructedClass, typeinfo);
				}
				if (type == typeof(bool)) {
					return new BooleanObject();
				}
				if (EventManagerImpl.ManagedDataFactory.IsBasicType(type)) {
					return new BasicObject(type);
				}
				if (type == typeof(string)) {
					return new StringObject();
				}
				if (EventManagerImpl.ManagedDataFactory.IsEnumerationMapper(typeinfo)) {
					return new EnumMapperObject();
				}
				if (EventManagerImpl.ManagedDataFactory.IsEnumeration(typeinfo)) {
					// Enumeration holders built here have no mapper.
					return new EnumObject(null);
				}
				if (EventManagerImpl.ManagedDataFactory.IsResult(typeinfo)) {
					return new ResultObject();
				}
				return null;
			}
			public static INativeObject CreateObjectFromNativeType(TypeInfoC typeInfo) {
				bool found = EventManagerImpl.ManagedDataFactory.GetRelatedManagedType(typeInfo, out Type type, EventManagerImpl.ManagedDataFactory.Origin.DotNet);
				// Enumerations, enum mappers and image sizers continue even without a managed type
				// mapping, because CreateObjectFromManagedType recognizes them from typeInfo.
				if (found || EventManagerImpl.ManagedDataFactory.IsEnumeration(typeInfo) || EventManagerImpl.ManagedDataFactory.IsEnumerationMapper(typeInfo) || EventManagerImpl.ManagedDataFactory.IsImageSizer(typeInfo)) {
					return CreateObjectFromManagedType(type, typeInfo);
				}
				return null;
			}
			/// <summary>
			/// Owns a native string from construction until Dispose; Pin returns that pointer
			/// directly, so Unpin has nothing to release.
			/// </summary>
			private class StringObject : INativeObject {
				private readonly nint _typedData;

				public StringObject() {
					_typedData = SkStringFunctions.iisu_createString();
				}

				public StringObject(string str) {
					_typedData = SkStringFunctions.iisu_createString();
					SkStringFunctions.SkString_copyFrom(_typedData, str, str.Length);
				}

				#region INativeObject Members

				public object Data {
					get { return _typedData; }
				}

				public void Dispose() {
					SkStringFunctions.iisu_destroyString(_typedData);
				}

				public object ConvertToManaged() {
					// Reads the native string's current content back as a managed string.
					return SkStringFunctions.SkString_ptr(_typedData);
				}

				public nint Pin() {
					return _typedData;
				}

				public void Unpin() {
				}

				#endregion
			}

			/// <summary>
			/// Native array created from typeInfo; ConvertToManaged reads its size and then reads
			/// each element as a native string.
			/// </summary>
			private class StringArrayObject : INativeObject {
				private readonly TypeInfoC _typeInfo;

				private readonly nint _typedData;

				public StringArrayObject(TypeInfoC typeInfo) {
					_typeInfo = typeInfo;
					_typedData = SkArrayFunctions.iisu_createArray(typeInfo);
				}

				#region INativeObject Members

				public object Data {
					get { return _typedData; }
				}

				public void Dispose() {
					SkArrayFunctions.iisu_destroyArray(_typedData, _typeInfo);
				}

				public object ConvertToManaged() {
					int sz = (int) SkArrayFunctions.SkArray_getSize(_typedData, _typeInfo);
					string[] stringVals = new string[sz];
					for (int i = 0; i < sz; i++) {
						nint elemPtr = SkArrayFunctions.SkArray_getElementPtr(_typedData, _typeInfo, i);
						string str = SkStringFunctions.SkString_ptr(elemPtr);
						stringVals[i] = str;
					}

					return stringVals;
				}

				public nint Pin() {
					return _typedData;
				}

				public void Unpin() {
				}

				#endregion
			}
			
			/// <summary>
			/// Same native array handling, but each element is copied out as a T with
			/// Marshal.PtrToStructure.
			/// </summary>
			private class ArrayValue<T> : INativeObject {
				private readonly TypeInfoC _typeInfo;

				private readonly nint _typedData;

				public ArrayValue(TypeInfoC typeInfo) {
					_typeInfo = typeInfo;
					_typedData = SkArrayFunctions.iisu_createArray(typeInfo);
				}

				#region INativeObject Members

				public object Data {
					get { return _typedData; }
				}

				public void Dispose() {
					SkArrayFunctions.iisu_destroyArray(_typedData, _typeInfo);
				}

				public object ConvertToManaged() {
					int sz = (int) SkArrayFunctions.SkArray_getSize(_typedData, _typeInfo);
					T[] values = new T[sz];
					for (int i = 0; i < sz; i++) {
						nint elemPtr = SkArrayFunctions.SkArray_getElementPtr(_typedData, _typeInfo, i);
						T elem = (T) Marshal.PtrToStructure(elemPtr, typeof(T));
						values[i] = elem;
					}

					return values;
				}

				public nint Pin() {
					return _typedData;
				}

				public void Unpin() {
				}

				#endregion
			}
			
	  
			/// <summary>
			/// Keeps the value in managed Data; Pin copies it into a new unmanaged buffer, and
			/// Unpin reads the buffer back, picking up native writes, then frees it.
			/// </summary>
			private class BasicObject : INativeObject {
				public BasicObject(Type type) {
					// Starts from the type's default value, for example 0 for int.
					Data = Activator.CreateInstance(type);
				}

				public BasicObject(object o) {
					Data = o;
				}

				private nint _ptr = IntPtr.Zero;

				#region INativeObject Members

				public object Data { get; private set; }

				public void Dispose() {
				}

				public virtual object ConvertToManaged() {
					return Data;
				}

				public nint Pin() {
					// The buffer is sized to the marshaled size of the value, for example 4 bytes
					// for a float.
					int size = Marshal.SizeOf(Data);
					_ptr = Marshal.AllocHGlobal(size);
					Marshal.StructureToPtr(Data, _ptr, false);
					return _ptr;
				}

				public void Unpin() {
					Data = Marshal.PtrToStructure(_ptr, Data.GetType());
					Marshal.FreeHGlobal(_ptr);
					_ptr = IntPtr.Zero;
				}

				#endregion
			}

			/// <summary>
			/// Receives an ImageSizerImplStruct and turns it into an ImageSizerImpl by copying its
			/// Type and func.
			/// </summary>
			private class ImageSizerObject : BasicObject {
				public ImageSizerObject() : base(typeof(ImageSizerImplStruct)) {
				}

				public override object ConvertToManaged() {
					ImageSizerImplStruct imageSizerStruct = (ImageSizerImplStruct) Data;
					return new ImageSizerImpl() { Type = imageSizerStruct.Type, func = imageSizerStruct.func };
				}
			}

			/// <summary>
			/// Stored as a single byte, 0 or 1, so native code sees a one-byte boolean; any nonzero
			/// byte read back converts to true.
			/// </summary>
			private class BooleanObject : INativeObject {
				private byte _typedData;
				public BooleanObject() {
					_typedData = 0;
				}

				public BooleanObject(bool b) {
					_typedData = b ? (byte)1 : (byte)0;
				}

				private nint _ptr = IntPtr.Zero;

				#region INativeObject Members

				public object Data {
					get { return _typedData; }
				}

				public void Dispose() {
				}

				public object ConvertToManaged() {
					return _typedData != 0;
				}

				public nint Pin() {
					_ptr = Marshal.AllocHGlobal(1);
					Marshal.StructureToPtr(_typedData, _ptr, false);
					return _ptr;
				}

				public void Unpin() {
					_typedData = (byte) Marshal.PtrToStructure(_ptr, typeof(byte));
					Marshal.FreeHGlobal(_ptr);
					_ptr = IntPtr.Zero;
				}

				#endregion
			}

			/// <summary>
			/// Creates a native enum mapper when constructed; Dispose destroys it and zeroes the
			/// pointer so a second Dispose does nothing.
			/// </summary>
			private class EnumMapperObject : INativeObject {
				private nint _ptr;

				public EnumMapperObject() {
					_ptr = EnumMapperFunctions.iisu_createEnumMapper();
				}

				#region INativeObject Members

				public object Data {
					get { return _ptr; }
				}

				public void Dispose() {
					// Not created means don't destroy
					if (_ptr != IntPtr.Zero) {
						EnumMapperFunctions.iisu_destroyEnumMapper(_ptr);
						_ptr = IntPtr.Zero;
					}
				}

				public object ConvertToManaged() {
					return new EnumMapperImpl(_ptr);
				}

				public nint Pin() {
					return _ptr;
				}

				public void Unpin() {
				}

				#endregion
			}

			/// <summary>
			/// Value is 0 from construction; ConvertToManaged wraps it together with the mapper,
			/// which is null when built by the factory, into an EnumImpl.
			/// </summary>
			private class EnumObject : INativeObject {
				private readonly IEnumMapper _mapper;
				private uint _typedData;
				private GCHandle _pinHandle;

				public EnumObject(IEnumMapper mapper) {
					_typedData = 0;
					_mapper = mapper;
				}

				#region INativeObject Members

				public object Data {
					get { return _typedData; }
				}

				public void Dispose() {
				}

				public object ConvertToManaged() {
					IEnum enumv = new EnumImpl(_typedData, _mapper);

					return enumv;
				}

				public nint Pin() {
					_pinHandle = GCHandle.Alloc(_typedData, GCHandleType.Pinned);
					return _pinHandle.AddrOfPinnedObject();
				}

				public void Unpin() {
					// Native code wrote into the pinned box, not into the field.
					_typedData = (uint) _pinHandle.Target;
					_pinHandle.Free();
				}

				#endregion
			}

			/// <summary>
			/// Passes an ErrorC through a buffer sized to ErrorC; after Unpin, ConvertToManaged
			/// builds an Error from its code and message.
			/// </summary>
			private class ResultObject : INativeObject {
				private ErrorC _typedData;

				#region INativeObject Members

				public object Data {
					get { return _typedData; }
				}

				public void Dispose() {
				}

				public virtual object ConvertToManaged() {
					return new Error(_typedData.ErrorCode, 0, _typedData.Message, null);
				}

				public nint Pin() {
					int size = Marshal.SizeOf(typeof(ErrorC));
					_ptr = Marshal.AllocHGlobal(size);
					Marshal.StructureToPtr(_typedData, _ptr, false);
					return _ptr;
				}

				public void Unpin() {
					_typedData = (ErrorC) Marshal.PtrToStructure(_ptr, _typedData.GetType());
					Marshal.FreeHGlobal(_ptr);
					_ptr = IntPtr.Zero;
				}

				private nint _ptr = IntPtr.Zero;
				#endregion
			}
		}
	}

    // CommandManagerOperation DotNet implementation
    class CommandManagerOperationImp<T> : ICommandManagerOperation<T> {
        readonly CommandManagerImpl _commandManager;
        ulong _commandCallerID;
        FunctionTypeInfoC _functionTypeInfo;

        public CommandManagerOperationImp(CommandManagerImpl commandManager, ulong commandCallerID, FunctionTypeInfoC functionTypeInfo) {
            _commandManager = commandManager;
            _commandCallerID = commandCallerID;
            _functionTypeInfo = functionTypeInfo;
        }

        public T WaitForReturnValue() {
            TypeInfoC returnType = _functionTypeInfo.GetReturnTypeInfo();
            // The return wrapper is stripped so the buffer matches the bare value type written by
            // native code.
            returnType = returnType.RemoveReturn();

            CommandManagerImpl.INativeObject iBuffer = CommandManagerImpl.NativeDataFactory.CreateObjectFromNativeType(returnType);
            if(iBuffer == null) throw new DotNetIisuException(string.Format("WaitForReturnValue: Unsupported native type '{0}' as return value", returnType.Name));
            
            try {
                IntPtr ptr = iBuffer.Pin();
                // The caller ID is passed by reference and may be updated by the native call.
                ErrorC err = CommandManagerFunctions.SkCommandManager_waitForReturnValue(_commandManager.CommandManagerPtr, returnType, ref _commandCallerID, ptr);

                // Runs before the error check so unmanaged memory is released when the call fails;
                // it is skipped if the native call itself throws.
                iBuffer.Unpin(); // Always unpin even if exception
                if(!err.Success) throw err.CreateException();

                // Cast fails with InvalidCastException if the converted object is not a T.
                return (T) iBuffer.ConvertToManaged();
            }
            finally {
                iBuffer.Dispose();
            }
        }

        public bool IsReturnValueReady() {
            bool res;
            ErrorC err = CommandManagerFunctions.SkCommandManager_isReturnValueReady(_commandManager.CommandManagerPtr, _commandCallerID, out res);
            if (!err.Success) throw err.CreateException();
            return res;
        }
        public bool TryGetReturnValue(out T val)
        {
            TypeInfoC returnType = _functionTypeInfo.GetReturnTypeInfo();
            // The return wrapper is kept only for the one type ID tested here; every other type is
            // unwrapped as in WaitForReturnValue.
            if (!returnType.IsReturn || returnType.TypeID != (uint)TypeInfoDefinition.RESULT_ID)
                returnType = returnType.RemoveReturn();

            CommandManagerImpl.INativeObject iBuffer = CommandManagerImpl.NativeDataFactory.CreateObjectFromNativeType(returnType);
            if(iBuffer == null) throw new DotNetIisuException(string.Format("WaitForReturnValue: Unsupported native type '{0}' as return value", returnType.Name));
            
            try
            {
                IntPtr ptr = iBuffer.Pin();

                ErrorC err = CommandManagerFunctions.SkCommandManager_tryGetReturnValue(_commandManager.CommandManagerPtr, returnType, ref _commandCallerID, ptr);
                iBuffer.Unpin(); // Always unpin even if exception
                // Any native failure, including a value not yet ready, is reported as false with
                // default(T) rather than thrown.
                if (!err.Success)
                {
                    val = default(T);
                    return false;
                }
                val = (T)iBuffer.ConvertToManaged();
                return true;
            }
            finally
            {
                iBuffer.Dispose();
            }
        }
    }
}

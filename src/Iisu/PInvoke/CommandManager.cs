/*
 * Wraps a native command manager pointer so managed callers can list commands, read their metadata
 * and attributes, and send commands with typed arguments. SendCommandInternal first checks the
 * command's native function type info against the expected managed return type and the argument
 * count. It then turns each argument into an INativeObject from NativeDataFactory, pins the
 * pointers into one array, calls the native send, and finally unpins and disposes every buffer. A
 * typed SendCommand returns a CommandManagerOperationImp that keeps the caller ID. That operation
 * later builds a native buffer for the return type, lets native code fill it, and converts it back
 * to a managed value.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Reflection;
using Iisu.PInvoke.Interop;

namespace Iisu.PInvoke
{
    // CommandManager DotNet implementation
    internal class CommandManagerImpl : ICommandManager {
        // Access to SagCommandManager
        internal IntPtr CommandManagerPtr = IntPtr.Zero;

        /// <summary>
        /// If the native lookup fails, the exception built from the error code is thrown and no
        /// instance exists.
        /// </summary>
        public CommandManagerImpl(HandleImpl handle) {
            ErrorC err = HandleFunctions.iisuHandle_getCommandManager(handle.HandlePtr, out CommandManagerPtr);
            if(!err.Success) throw err.CreateException();
        }

        /// <summary>
        /// Same as the handle constructor, but the native command manager comes from a device
        /// pointer.
        /// </summary>
        public CommandManagerImpl(IntPtr devicePtr)
        {
            ErrorC err = DeviceFunctions.SkDevice_getCommandManager(devicePtr, out CommandManagerPtr);
            if (!err.Success) throw err.CreateException();
        }

        /// <summary>
        /// Reads the command count, then asks for each name by index from 0 to count - 1, so names
        /// come back in native index order. A count of 0 gives an empty list.
        /// </summary>
        public List<string> GetCommandsNameCollection() {
            List<string> commandsName = new List<string>();
            int count = 0;
            CommandManagerFunctions.SkCommandManager_getCommandCount(CommandManagerPtr, out count);

            string commandName;
            for (int commandID = 0; commandID < count; commandID++) {
                CommandManagerFunctions.SkCommandManager_getCommandName(CommandManagerPtr, commandID, out commandName);
                commandsName.Add(commandName);
            }
            return commandsName;
        }

        /// <summary>
        /// Passes dropReturn = false, so the native return type is checked against T and the result
        /// is kept for later retrieval. The returned operation is bound to the caller ID that
        /// native code assigned.
        /// </summary>
        public ICommandManagerOperation<T> SendCommand<T>(string command, params object[] parameters) {
            ulong commandCallerID;
            FunctionTypeInfoC functionTypeInfo;
            SendCommandInternal(command, false, typeof(T), out commandCallerID, out functionTypeInfo, parameters);
            ICommandManagerOperation<T> op = new CommandManagerOperationImp<T>(this, commandCallerID, functionTypeInfo);
            return op;
        }
        /// <summary>
        /// Passes dropReturn = true, so the return type check is skipped (typeof(void) is never
        /// compared) and the caller ID is discarded; no return value can be retrieved later.
        /// </summary>
        public void SendCommand(string command, params object[] parameters) {
            ulong commandCallerID;
            FunctionTypeInfoC functionTypeInfo;
            SendCommandInternal(command, true, typeof(void), out commandCallerID, out functionTypeInfo, parameters);
        }

        public IMetaInfo GetMetaInfo(string command)
        {
            IntPtr metaInfoPtr;
            // A failed call throws, while a successful call with a zero pointer means no meta info
            // and yields null.
            ErrorC err = CommandManagerFunctions.SkCommandManager_getMetaInfo(CommandManagerPtr, command, out metaInfoPtr);
            if (!err.Success) throw err.CreateException();
            if (metaInfoPtr == IntPtr.Zero)
                return null;
            try
            {
                // The native meta info is destroyed in the finally block right after construction,
                // even if the constructor throws. The returned object must therefore not rely on
                // metaInfoPtr after its constructor.
                return new MetaInfoImpl(metaInfoPtr);
            }
            finally
            {
                SkMetaInfoFunctions.iisu_destroyMetaInfo(metaInfoPtr);
            }
        }

        public IAttributes GetAttributes(string command)
        {
            uint value;
            ErrorC err = CommandManagerFunctions.SkCommandManager_getAttributes(CommandManagerPtr, command, out value);
            if(!err.Success) throw err.CreateException();
            // The raw native attribute flags are passed unchanged to AttributeImpl.
            return new AttributeImpl(value);
        }

        /// <summary>
        /// Sends one command after validating it against native type info. Every native buffer
        /// created here is released before returning, whether the send succeeds or throws.
        /// </summary>
        void SendCommandInternal(
            string command,
            bool dropReturn,
            Type expectedReturnType,
            out ulong commandCallerID,
            out FunctionTypeInfoC functionTypeInfo,
            params object[] parameters) {

            ErrorC err = CommandManagerFunctions.SkCommandManager_getCommandType(CommandManagerPtr, command, out functionTypeInfo);
            // The native error is kept as the inner exception so its code stays available to the
            // caller.
            if(!err.Success) throw new DotNetIisuException("SendCommand failed because related function type info is unknown", err.CreateException());

                // Uses IsAssignableFrom, so T may be the mapped managed type or any base type or
                // interface of it. For example, T = object accepts any return type that maps.
                if(!dropReturn) {
                TypeInfoC returnType = functionTypeInfo.GetReturnTypeInfo();
                Type tReturnType;
                bool bOk = EventManagerImpl.ManagedDataFactory.GetRelatedManagedType(returnType, out tReturnType, EventManagerImpl.ManagedDataFactory.Origin.DotNet);
                if (!bOk)
                    throw new DotNetIisuException("SendCommand failed because type '" + returnType.Name + "' of return value for command '" + command + "' cannot be handled");
                if (!expectedReturnType.IsAssignableFrom(tReturnType))
                    throw new DotNetIisuException("SendCommand failed because type '" + tReturnType + "' of return value for command '" + command + "' was expected where type '" + expectedReturnType + "' was provided");
            }
            uint nNbParamExpected = functionTypeInfo.GetNumberOfParameter();
            // Counts must match exactly. For example, 2 expected and 3 given throws here, before
            // any native memory is allocated.
            if(nNbParamExpected != parameters.Length) throw new DotNetIisuException(string.Format(
                "SendCommand failed because the number of parameters provided ({0}) does not match what is expected ({1})",
                parameters.Length, nNbParamExpected));

            // Parallel lists read by the finally block. Only objects already created are unpinned
            // and disposed, so a failure on a later argument still releases the earlier ones.
            List<INativeObject> paramBuffer = new List<INativeObject>();
            List<bool> needUnpinParamBuffer = new List<bool>();

            // The command name is copied into a native string, which is destroyed in the outer
            // finally.
            IntPtr commandPtr = SkStringFunctions.iisu_createString();
            SkStringFunctions.SkString_copyFrom(commandPtr, command, command.Length);
            try {
                commandCallerID = 0;
                List<IntPtr> paramData = new List<IntPtr>();
                for(uint i = 0; i < parameters.Length; i++) {
                    object objParam = parameters[i];
                    // Null is rejected up front because the type comparison below needs GetType().
                    if(objParam == null) throw new DotNetIisuException("SendCommand() does not accept null object as command parameter");

                    Type paramType;
                    bool bOk;
                    TypeInfoC paramNativeInfo = functionTypeInfo.GetParameterTypeInfo(i);
                    // For native enumeration parameters, Int32, UInt32 and managed enum values are
                    // all sent as UInt32. For example, an enum member with value 3 becomes 3u.
                    // Convert.ToUInt32 throws OverflowException for a negative Int32.
                    if (EventManagerImpl.ManagedDataFactory.IsEnumeration(paramNativeInfo) &&
                        (objParam is Int32 || objParam is UInt32 || objParam.GetType().IsEnum))
                    {
                        objParam = Convert.ToUInt32(objParam);
                        paramType = typeof(UInt32);
                    }
                    else if (EventManagerImpl.ManagedDataFactory.IsEnumeration(paramNativeInfo) && objParam is IEnum)
                    {
                        // An IEnum wrapper sends its Value, and the exact-type check below then
                        // requires that Value to be a UInt32.
                        objParam = ((IEnum)objParam).Value;
                        paramType = typeof(UInt32);
                    }
                    else
                    {
                        bOk = EventManagerImpl.ManagedDataFactory.GetRelatedManagedType(paramNativeInfo, out paramType, EventManagerImpl.ManagedDataFactory.Origin.DotNet);
                        // A null paramType cannot equal any runtime type, so an unmappable native
                        // type always fails the check below.
                        if (!bOk)
                            paramType = null;
                    }

                    // Exact type equality with no widening: passing an Int32 where the native type
                    // maps to Int64 throws.
                    if(objParam.GetType() != paramType) throw new DotNetIisuException(string.Format("SendCommand failed to because an incompatible type '{0}' for parameter ID {1} was provided where type '{2}' was expected", paramNativeInfo.Name, i, paramType));

                    // Returns null for types the factory does not handle (only bool, basic types
                    // and string are accepted).
                    INativeObject obj = NativeDataFactory.CreateObjectFromManaged(objParam);
                    if (obj == null) {
                        throw new DotNetIisuException(string.Format("SendCommand() does not accept '{0}' type as command parameter", objParam.GetType()));
                    }
                    paramBuffer.Add(obj);
                    // The pinned pointer stays valid until the matching Unpin in the finally
                    // block, which runs after the native send.
                    IntPtr param = obj.Pin();

                    paramData.Add(param);
                    needUnpinParamBuffer.Add(true);
                }
                // The IntPtr[] of argument pointers is pinned so native code gets a stable address
                // for the whole call. It is freed right after the send.
                var pin = System.Runtime.InteropServices.GCHandle.Alloc(paramData.ToArray(), System.Runtime.InteropServices.GCHandleType.Pinned);
                try {
                    IntPtr ptr = pin.AddrOfPinnedObject();
                    // Native code assigns commandCallerID, which later identifies this call's
                    // return value.
                    ErrorC errSend = CommandManagerFunctions.SkCommandManager_sendCommand(CommandManagerPtr, commandPtr, functionTypeInfo, ptr, dropReturn, out commandCallerID);
                    if(!errSend.Success) throw errSend.CreateException();
                }
                finally {
                    pin.Free();
                }
            }
            finally {
                // Unpin runs before Dispose: value buffers copy back and free their unmanaged
                // memory in Unpin, while native strings and arrays are released in Dispose.
                for(int i = 0; i < paramBuffer.Count; i++) {
                    if(needUnpinParamBuffer[i]) {
                        paramBuffer[i].Unpin();
                    }
                    paramBuffer[i].Dispose();
                }
                SkStringFunctions.iisu_destroyString(commandPtr);
            }
        }

        /// <summary>
        /// A list of types with position-by-position equality, comparing Type references, and a
        /// hash made by XOR of the element hashes. Equals casts its argument directly, so it
        /// expects another MyTypeCollection.
        /// </summary>
        internal class MyTypeCollection : List<Type> {
            public MyTypeCollection(IEnumerable<Type> collection) : base(collection) {
            }
            public override bool Equals(object obj) {
                MyTypeCollection tested = (MyTypeCollection)obj;
                if(tested.Count != Count) return false;
                for(int i = 0; i < Count; i++)
                    if(this[i] != tested[i]) return false;
                return true;
            }
            public override int GetHashCode() {
                int sum = 0;
                // XOR ignores order and cancels pairs. For example, [Int32, String] and [String,
                // Int32] share a hash but are not Equal, and [Int32, Int32] hashes to 0, as does
                // an empty list.
                for(int i = 0; i < Count; i++) sum = sum ^ this[i].GetHashCode();
                return sum;
            }

            /// <summary>
            /// Produces, for example, "MyTypeCollection(Int32,String,)", with a comma after every
            /// name.
            /// </summary>
            public override string ToString() {
                StringBuilder sb = new StringBuilder();
                sb.Append("MyTypeCollection(");
                foreach(Type type in this) {
                    sb.Append(type.Name);
                    sb.Append(",");
                }
                sb.Append(")");
                return sb.ToString();
            }

        }


        /// <summary>
        /// Groups a target object, a reflected method and an assembly. Obj and MethodInfo are
        /// readonly, while Assembly can be reassigned.
        /// </summary>
        internal class MethodData
        {
            public readonly object Obj;
            public readonly System.Reflection.MethodInfo MethodInfo;
            public System.Reflection.Assembly Assembly;
            public MethodData(object obj, System.Reflection.MethodInfo methodInfo, System.Reflection.Assembly assembly)
            {
                this.Obj = obj;
                this.MethodInfo = methodInfo;
                this.Assembly = assembly;
            }
        }

        /// <summary>
        /// Buffer protocol used for arguments and return values. Pin gives native code a pointer,
        /// Unpin takes back what native code wrote and frees temporary memory, and Dispose releases
        /// storage owned on the native side. Each Pin must be followed by one Unpin.
        /// </summary>
        internal interface INativeObject : IDisposable {
            object Data { get; }
            object ConvertToManaged();
            IntPtr Pin();
            void Unpin();
        }

        internal static class NativeDataFactory {
            /// <summary>
            /// Boolean is tested before IsBasicType so a bool goes through BooleanObject as a
            /// single byte. Marshal.SizeOf on a boxed bool gives 4.
            /// </summary>
            public static INativeObject CreateObjectFromManaged(object input) {
                if(input is Boolean) return new NativeDataFactory.BooleanObject((bool)input);
                if( EventManagerImpl.ManagedDataFactory.IsBasicType(input.GetType()))
                    return new NativeDataFactory.BasicObject(input);
                if(input is string) return new NativeDataFactory.StringObject((string)input);
                else return null;
            }

            /// <summary>
            /// The order of checks decides the buffer kind: image sizer and arrays are tested
            /// before scalar types. The enum mapper, enumeration and result cases look only at
            /// typeinfo, not at type.
            /// </summary>
            private static INativeObject CreateObjectFromManagedType(Type type, TypeInfoC typeinfo) {
                if( EventManagerImpl.ManagedDataFactory.IsImageSizer(typeinfo)) {
                    return new NativeDataFactory.ImageSizerObject();
                }
                else if( typeinfo.IsArray) {
                    if(type == typeof(string[])) {
                        return new NativeDataFactory.StringArrayObject(typeinfo);
                    }
                    
                    // Any array other than string[] becomes ArrayValue<element type>, built
                    // through reflection with typeinfo as the only constructor argument.
                    var constructor      = typeof(NativeDataFactory.ArrayValue<>).MakeGenericType(new Type[] {type.GetElementType()}); 
                    return (INativeObject)Activator.CreateInstance(constructor, typeinfo );
                }
                else if(type == typeof(Boolean)) {
                    return new NativeDataFactory.BooleanObject();
                }
                else if( EventManagerImpl.ManagedDataFactory.IsBasicType(type)) {
                    return new NativeDataFactory.BasicObject(type);
                }
                else if(type == typeof(string)) {
                    return new NativeDataFactory.StringObject();
                }
                else if( EventManagerImpl.ManagedDataFactory.IsEnumerationMapper(typeinfo)) {
                    return new NativeDataFactory.EnumMapperObject();
                }
                else if( EventManagerImpl.ManagedDataFactory.IsEnumeration(typeinfo)) {
                    // The mapper is null, so the EnumImpl produced on conversion carries no
                    // mapper.
                    return new NativeDataFactory.EnumObject(null);
                }
                else if( EventManagerImpl.ManagedDataFactory.IsResult(typeinfo)) {
                    return new NativeDataFactory.ResultObject();
                }

                return null;
            }

            public static INativeObject CreateObjectFromNativeType(TypeInfoC typeInfo) {
                Type realType;
                // Accepts the type when a managed mapping exists or when it is an enum mapper, an
                // enumeration or an image sizer. In those last cases realType is whatever the
                // failed lookup assigned. Returns null when nothing matches, and both callers in
                // this file turn that into an exception.
                if( EventManagerImpl.ManagedDataFactory.GetRelatedManagedType(typeInfo, out realType,EventManagerImpl.ManagedDataFactory.Origin.DotNet) ||
                    EventManagerImpl.ManagedDataFactory.IsEnumerationMapper(typeInfo) ||
                    EventManagerImpl.ManagedDataFactory.IsEnumeration(typeInfo) ||
                    (EventManagerImpl.ManagedDataFactory.IsImageSizer(typeInfo))) {
                    return CreateObjectFromManagedType(realType, typeInfo);
                }
                return null;
            }

            /// <summary>
            /// Owns a native string created in either constructor and destroyed in Dispose. Pin
            /// hands out the native pointer itself, so native writes land directly and Unpin has
            /// nothing to do.
            /// </summary>
            class StringObject : INativeObject {
                private readonly IntPtr _typedData = IntPtr.Zero;
                public StringObject() {
                    _typedData = SkStringFunctions.iisu_createString();
                }
                public StringObject(string str) {
                    _typedData = SkStringFunctions.iisu_createString();
                    SkStringFunctions.SkString_copyFrom(_typedData, str, str.Length);
                }

                public object Data { get { return _typedData; } }

                public void Dispose() {
                    SkStringFunctions.iisu_destroyString(_typedData);
                }

                public object ConvertToManaged() {
                    // Reads the native string's current contents, so text written by native code
                    // becomes the managed result.
                    return SkStringFunctions.SkString_ptr(_typedData);
                }
                public IntPtr Pin() {
                    return _typedData;
                }

                public void Unpin() {
                }
            }
            /// <summary>
            /// Owns a native array built from typeInfo. ConvertToManaged reads the size, then turns
            /// each element pointer into a managed string.
            /// </summary>
            class StringArrayObject : INativeObject {
                private readonly IntPtr _typedData = IntPtr.Zero;
                private readonly TypeInfoC _typeInfo ;

                public StringArrayObject(TypeInfoC typeInfo) {
                    _typeInfo = typeInfo;
                    _typedData = SkArrayFunctions.iisu_createArray(typeInfo);
                }
                public object Data { get { return _typedData; } }
                public void Dispose() {
                    SkArrayFunctions.iisu_destroyArray(_typedData, _typeInfo);
                }
                public object ConvertToManaged() {
                    Int32 count = (int)SkArrayFunctions.SkArray_getSize(_typedData, _typeInfo);
                    string[] result = new string[count];
                    for(int i = 0; i < count; i++) {
                        IntPtr ptr = SkArrayFunctions.SkArray_getElementPtr(_typedData, _typeInfo, i);
                        result[i] = SkStringFunctions.SkString_ptr(ptr);
                    }
                    return result;
                }
                public IntPtr Pin() {
                    return _typedData;
                }
                public void Unpin() {
                }
            }

            /// <summary>
            /// Owns a native array of T. Each element is read with Marshal.PtrToStructure, so T's
            /// marshalled layout must match the native element.
            /// </summary>
            class ArrayValue<T> : INativeObject {
                private readonly IntPtr _typedData = IntPtr.Zero;
                private readonly TypeInfoC _typeInfo ;

                public ArrayValue(TypeInfoC typeInfo) {
                    _typeInfo = typeInfo;
                    _typedData = SkArrayFunctions.iisu_createArray(typeInfo);
                }
                public object Data { get { return _typedData; } }
                public void Dispose() {
                    SkArrayFunctions.iisu_destroyArray(_typedData, _typeInfo);
                }
                public object ConvertToManaged() {
                    int count = (int)SkArrayFunctions.SkArray_getSize(_typedData, _typeInfo);
                    T[] result = new T[count];
                    for(int i = 0; i < count; i++) {
                        IntPtr ptr = SkArrayFunctions.SkArray_getElementPtr(_typedData, _typeInfo, i);
                        result[i] = (T) Marshal.PtrToStructure(ptr, typeof(T));
                    }
                    return result;
                }
                public IntPtr Pin() {
                    return _typedData;
                }
                public void Unpin() {
                }
            }

            /// <summary>
            /// Holds a boxed value. The Type constructor starts from a default instance (for
            /// example, 0 for Int32) for native code to fill.
            /// </summary>
            class BasicObject : INativeObject {
                public BasicObject(Type type) {
                    Data = Activator.CreateInstance( type );
                }
                public BasicObject(object o) {
                    Data = o;
                }

                public object Data { get; private set; }
                IntPtr _ptr = IntPtr.Zero;

                public void Dispose() {
                }
                public virtual object ConvertToManaged() {
                    return Data;
                }

                /// <summary>
                /// Allocates Marshal.SizeOf(Data) bytes (4 for Int32) and copies the value in.
                /// Dispose frees nothing, so only Unpin releases this memory.
                /// </summary>
                public IntPtr Pin() {
                    int byteMemCount = Marshal.SizeOf( Data);
                    _ptr = Marshal.AllocHGlobal(byteMemCount);
                    Marshal.StructureToPtr(Data, _ptr, false);
                    return _ptr;
                }
                public void Unpin() {
                    // Replaces Data with what is now in unmanaged memory, which is how native
                    // output reaches ConvertToManaged.
                    Data = Marshal.PtrToStructure(_ptr, Data.GetType());
                    Marshal.FreeHGlobal(_ptr);
                    _ptr = IntPtr.Zero;
                }
            }

            /// <summary>
            /// Native code fills an ImageSizerImplStruct, and conversion copies its Type and func
            /// into a new ImageSizerImpl.
            /// </summary>
            class ImageSizerObject : BasicObject {
                public ImageSizerObject()
                : base( typeof(ImageSizerImplStruct)) {
                    
                }
                public override object ConvertToManaged() {
                    ImageSizerImplStruct modeStruct = (ImageSizerImplStruct)Data;
                    ImageSizerImpl mode = new ImageSizerImpl();
                    mode.Type = modeStruct.Type;
                    mode.func = modeStruct.func;
                    return mode;
                }
            }


            /// <summary>
            /// Stores the flag as one byte, 0 or 1, and pins a 1-byte unmanaged copy. On conversion
            /// any non-zero byte, for example 2, reads as true.
            /// </summary>
            class BooleanObject : INativeObject {
                private byte _typedData;
                IntPtr _ptr = IntPtr.Zero;

                public BooleanObject() {
                    _typedData = 0;
                }
                public BooleanObject(Boolean b) {
                    _typedData = (b)?(byte)1:(byte)0;
                }
                public object Data { get { return _typedData; } }
                public void Dispose() {
                }
                public object ConvertToManaged() {
                    return _typedData != 0;
                }

                public IntPtr Pin() {
                    _ptr = Marshal.AllocHGlobal(1);
                    Marshal.StructureToPtr(_typedData, _ptr, false);
                    return _ptr;
                }
                public void Unpin() {
                    _typedData = (byte)Marshal.PtrToStructure(_ptr, typeof(byte));
                    Marshal.FreeHGlobal(_ptr);
                    _ptr = IntPtr.Zero;
                }
            }
            
            /// <summary>
            /// Owns a native enum mapper created in the constructor. Dispose destroys it at most
            /// once by zeroing _ptr, and Pin exposes the pointer itself.
            /// </summary>
            class EnumMapperObject : INativeObject {
                private IntPtr _ptr;

                public EnumMapperObject() {
                    _ptr = EnumMapperFunctions.iisu_createEnumMapper();
                }
                
                public object Data { get { return _ptr; } }

                public void Dispose() {
                    if(_ptr != IntPtr.Zero) {
                        EnumMapperFunctions.iisu_destroyEnumMapper(_ptr);
                        _ptr = IntPtr.Zero;
                    }
                }
                public object ConvertToManaged() {
                    // Passes _ptr to EnumMapperImpl, and callers dispose this object in their
                    // finally block after conversion.
                    IEnumMapper status = new EnumMapperImpl(_ptr);
                    return status;
                }

                public IntPtr Pin() {
                    return _ptr;
                }
                public void Unpin() {
                }
            }


            /// <summary>
            /// Holds an enumeration as a uint paired with an optional mapper.
            /// </summary>
            class EnumObject : INativeObject {
                private readonly IEnumMapper _mapper;
                private uint _typedData;
                GCHandle _pinHandle;

                public EnumObject(IEnumMapper mapper) {
                    _typedData = 0;
                    _mapper = mapper;
                }
                public object Data { get { return _typedData; } }
                public void Dispose() {
                }
                public object ConvertToManaged() {
                    IEnum status = new EnumImpl(_typedData, _mapper);
                    return status;
                }

                public IntPtr Pin() {
                    // GCHandle.Alloc boxes _typedData and pins that box, so native code writes
                    // into the box, not into the field.
                    _pinHandle = GCHandle.Alloc(_typedData, GCHandleType.Pinned);
                    IntPtr pData = _pinHandle.AddrOfPinnedObject();
                    return pData;
                }
                public void Unpin() {
                    // Reads the boxed value back before freeing the handle. For example, if native
                    // code wrote 2, _typedData becomes 2.
                    _typedData = (uint)_pinHandle.Target;
                    _pinHandle.Free();
                }
            }

            /// <summary>
            /// Marshals an ErrorC through unmanaged memory sized by Marshal.SizeOf(typeof(ErrorC)).
            /// </summary>
            class ResultObject : INativeObject {
                private ErrorC _typedData;
                IntPtr _ptr = IntPtr.Zero;

                public object Data { get { return _typedData; } }
                public void Dispose() {
                }
                public virtual object ConvertToManaged() {
                    // Only the error code and message are carried over; the other Error arguments
                    // are 0 and null.
                    return new Error( _typedData.ErrorCode, 0, _typedData.Message, null);
                }

                public IntPtr Pin() {
                    int byteMemCount = Marshal.SizeOf(typeof(ErrorC));
                    _ptr = Marshal.AllocHGlobal(byteMemCount);
                    Marshal.StructureToPtr(_typedData, _ptr, false);
                    return _ptr;
                }
                public void Unpin() {
                    _typedData = (ErrorC)Marshal.PtrToStructure(_ptr, _typedData.GetType());
                    Marshal.FreeHGlobal(_ptr);
                    _ptr = IntPtr.Zero;
                }
            }
        }
    }

    // CommandManagerOperation DotNet implementation
    class CommandManagerOperationImp<T> : ICommandManagerOperation<T> {
        readonly CommandManagerImpl _commandManager;
        /// <summary>
        /// Passed by ref to the native wait and try-get calls, so native code may update it.
        /// </summary>
        ulong _commandCallerID;
        FunctionTypeInfoC _functionTypeInfo;

        public CommandManagerOperationImp(CommandManagerImpl commandManager, ulong commandCallerID, FunctionTypeInfoC functionTypeInfo) {
            _commandManager = commandManager;
            _commandCallerID = commandCallerID;
            _functionTypeInfo = functionTypeInfo;
        }

        /// <summary>
        /// Removes the return flag from the return type info, creates a matching buffer, and lets
        /// native code fill it for this caller ID. Unpin comes before the error check so a failure
        /// still frees pinned memory, and Dispose runs in finally. The converted object is cast to
        /// T, which SendCommand&lt;T&gt; already checked against the mapped type.
        /// </summary>
        public T WaitForReturnValue() {
            TypeInfoC returnType = _functionTypeInfo.GetReturnTypeInfo();
            returnType = returnType.RemoveReturn();

            CommandManagerImpl.INativeObject iBuffer = CommandManagerImpl.NativeDataFactory.CreateObjectFromNativeType(returnType);
            // Thrown before any native buffer exists, so there is nothing to release.
            if(iBuffer == null) throw new DotNetIisuException(string.Format("WaitForReturnValue: Unsupported native type '{0}' as return value", returnType.Name));
            
            try {
                IntPtr ptr = iBuffer.Pin();
                ErrorC err = CommandManagerFunctions.SkCommandManager_waitForReturnValue(_commandManager.CommandManagerPtr, returnType, ref _commandCallerID, ptr);

                iBuffer.Unpin(); // Always unpin even if exception
                if(!err.Success) throw err.CreateException();

                T r = (T) iBuffer.ConvertToManaged();
                return r;
            }
            finally {
                iBuffer.Dispose();
            }
        }

        public bool IsReturnValueReady() {
            bool res;
            // Queries readiness only; no buffer is created and no value is read.
            ErrorC err = CommandManagerFunctions.SkCommandManager_isReturnValueReady(_commandManager.CommandManagerPtr, _commandCallerID, out res);
            if (!err.Success) throw err.CreateException();
            return res;
        }
        /// <summary>
        /// Like WaitForReturnValue, but a native failure gives false and default(T) instead of an
        /// exception. An unsupported return type still throws.
        /// </summary>
        public bool TryGetReturnValue(out T val)
        {
            TypeInfoC returnType = _functionTypeInfo.GetReturnTypeInfo();
            // The return flag is kept only for a return-flagged RESULT type. For example, IsReturn
            // true with TypeID RESULT_ID stays as is, while any other type info has the flag
            // removed.
            if (!returnType.IsReturn || returnType.TypeID != (uint)TypeInfoDefinition.RESULT_ID)
                returnType = returnType.RemoveReturn();

            CommandManagerImpl.INativeObject iBuffer = CommandManagerImpl.NativeDataFactory.CreateObjectFromNativeType(returnType);
            if(iBuffer == null) throw new DotNetIisuException(string.Format("WaitForReturnValue: Unsupported native type '{0}' as return value", returnType.Name));
            
            try
            {
                IntPtr ptr = iBuffer.Pin();

                ErrorC err = CommandManagerFunctions.SkCommandManager_tryGetReturnValue(_commandManager.CommandManagerPtr, returnType, ref _commandCallerID, ptr);
                iBuffer.Unpin(); // Always unpin even if exception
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

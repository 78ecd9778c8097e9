/*
 * Connects native event notifications to managed delegates. Each constructor gets a native event
 * manager pointer, then fills, once per process, the static builtMethods table, which maps each
 * native parameter-type signature to a callback class compiled from the source that
 * GenerateAllCode emits. RegisterEventListener checks a delegate against the event's parameter
 * types and builds the same signature list to pick the matching class. It hands native code a
 * cdecl function pointer to a proxy and keeps the proxy in registrationList so it stays alive and
 * can be unregistered. When an event fires, the proxy boxes its arguments and
 * ManagedDataFactory.CallDelegate converts each one to the delegate's parameter type before
 * invoking it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Reflection.Emit;
using Iisu.PInvoke.Interop;



namespace Iisu.PInvoke
{
    internal class EventManagerImpl : IEventManager
    {
        const string LogFile = "iisuNetEvents.log";
        /// <summary>
        /// Log to file for distributed applications, where no debug output console is available
        /// </summary>
        const bool LogEnabled = false;

        /// <summary>
        /// Native event manager that both constructors fill through an out argument; every native
        /// call below passes it back unchanged.
        /// </summary>
        private readonly IntPtr _eventManagerPtr;

        // registrationList list to save delegates given by user.
        // So we can Unregister them again
        internal Dictionary<RegistrationKey, RegistrationData> registrationList = new Dictionary<RegistrationKey, RegistrationData>();

        /// <summary>
        /// In unity we can't create IL code at runtime, because of some security problems :( 
        /// So this method will tell us whether our code is running inside an unity application.
        /// If so, we have to register all needed types before running inside unity editor
        /// </summary>
        private bool InUnity()
        {
            Log("in unity : {0}", Type.GetType("UnityEngine.MonoBehaviour") != null);
            // unity editor does not use an own domain!
            return Type.GetType("UnityEngine.MonoBehaviour") != null;
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="handle">PInvokewrapped iisu::Handle</param>
        public EventManagerImpl(HandleImpl handle)
        {
            // A failed native lookup throws before any signature loading happens, so no instance
            // exists without a valid manager pointer.
            ErrorC result = HandleFunctions.iisuHandle_getEventManager(handle.HandlePtr, out _eventManagerPtr);
            if (!result.Success)
            {
                throw result.CreateException();
            }
            // Fills the static builtMethods table that RegisterEventListener later reads through
            // BuildMethod.
            LoadAllSignatures();
        }

        static private void LoadAllSignatures()
        {
            // Both constructors call this, and the static flag limits the assembly scan to the
            // first construction in the process.
            if (_codeCached)
            {
                return;
            }
            _codeCached = true;

            // Index i here must equal the idx that GenerateAllCode gave the class for the same
            // list entry, so both must build the list with GetAllPossibleSignatures from the same
            // enum.
            List<CommandManagerImpl.MyTypeCollection> myTypeCollection = GetAllPossibleSignatures();
            Assembly assembly = Assembly.GetAssembly(typeof(EventManagerImpl));
            for (int i = 0; i < myTypeCollection.Count; i++)
            {
                // look for available class implementation
                Type type = assembly.GetType("Iisu.PInvoke.DynamicNativeFunctionCallback" + i);
                Log("type != null = {0}", type != null);
                Log("type : {0}", type);
                // If the assembly has no class for index i, type is null and
                // Activator.CreateInstance throws ArgumentNullException.
                object instance = Activator.CreateInstance(type);
                // The returned MethodInfo is later invoked reflectively with the user delegate and
                // the event's function type info to get a proxy delegate.
                MethodInfo mi = type.GetMethod("ConstructProxyDelegate");
                CommandManagerImpl.MethodData md = new CommandManagerImpl.MethodData(instance, mi, assembly);
                // Dictionary.Add throws on a repeated key; GetAllPossibleSignatures removes
                // repeats before this loop.
                builtMethods.Add(myTypeCollection[i], md);
            }
        }

        /// <summary>
        /// Event manager uses call back funcitons wit extra parameters
        /// </summary>
        static private List<CommandManagerImpl.MyTypeCollection> GetAllPossibleSignatures()
        {
            List<CommandManagerImpl.MyTypeCollection> result = new List<CommandManagerImpl.MyTypeCollection>();

            // Enum.GetValues returns values sorted by their unsigned magnitude, which gives a
            // stable order for both the code generator and the loader.
            foreach (FunctionTypeInfoDefinition functionTypeInfoDefinition in Enum.GetValues(typeof(FunctionTypeInfoDefinition)))
            {
                // Skips the enum value 0 and FUNCTION_INTERNAL_TYPE_ID, so neither contributes a
                // signature.
                if (functionTypeInfoDefinition == 0 || functionTypeInfoDefinition == FunctionTypeInfoDefinition.FUNCTION_INTERNAL_TYPE_ID)
                    continue;

                FunctionTypeInfoC funcTypeInfo = new FunctionTypeInfoC(functionTypeInfoDefinition);
                IList<Type> parameterList = new List<Type>();
                // Each parameter becomes the type it has in the native callback, not the type the
                // user's delegate sees; for example, a string parameter becomes IntPtr and a bool
                // becomes byte.
                for (uint i = 0; i < funcTypeInfo.GetNumberOfParameter(); ++i)
                {
                    TypeInfoC typeInfo = funcTypeInfo.GetParameterTypeInfo(i);
                    Type type;
                    // The bool result is not checked; for an id with no storage entry the out type
                    // is null, and for ENUMMAPPER_ID the stored entry itself is null.
                    ManagedDataFactory.GetNativeDataStorageTypeInManaged(typeInfo, out type);
                    parameterList.Add(type);
                }
                CommandManagerImpl.MyTypeCollection myTypeCollection = new CommandManagerImpl.MyTypeCollection(parameterList);

                // Contains uses MyTypeCollection's equality, so two function types with equal
                // parameter lists collapse into one entry only when that equality compares
                // contents.
                if (!result.Contains(myTypeCollection))
                {
                    // item not yet added to list
                    result.Add(myTypeCollection);
                }
            }
            return result;
        }

        /// <summary>
        /// Code generation is used to populate the assemply with code that we "need" for event dispatching.
        /// In this special case, we have to populate this code for all possible signatures.
        /// Signatures are based on datatypes, returntype of event / method and their parameters.
        /// </summary>
        static internal string GenerateAllCode()
        {
            // get all potential signatures : combination of parameters
            return string.Concat(new List<string>(GenerateAllCode(GetAllPossibleSignatures())).ToArray());
        }

        /// <summary>
        /// Same setup as the handle constructor, but the native manager comes from a device
        /// pointer.
        /// </summary>
        public EventManagerImpl(IntPtr devicePtr)
        {
            ErrorC result = DeviceFunctions.SkDevice_getEventManager(devicePtr, out _eventManagerPtr);
            if (!result.Success)
            {
                throw result.CreateException();
            }
            LoadAllSignatures();
        }

        /// <summary>
        /// Reads the event count, then asks for each name by index; the first failing call stops
        /// the loop.
        /// </summary>
        public List<string> GetEventsNameCollection()
        {
            int eventCount;
            ErrorC result = EventManagerFunctions.SkEventManager_getEventCount(_eventManagerPtr, out eventCount);
            List<string> eventNames = new List<string>();
            if (result.Success)
            {
                // The uint index is compared with the int count as long, so a negative count gives
                // an empty loop instead of wrapping.
                for (uint i = 0; i < eventCount; ++i)
                {
                    string eventName;
                    result = EventManagerFunctions.SkEventManager_getEventName(_eventManagerPtr, i, out eventName);
                    if (!result.Success)
                    {
                        break;
                    }
                    eventNames.Add(eventName);
                }
            }
            // One check covers a failed count call and a failed name call, so a partial list is
            // never returned; for example, if name 2 of 5 fails, the caller gets an exception
            // instead of two names.
            if (!result.Success)
            {
                throw new DotNetIisuException("EventManager failed on getting list of event names", result.CreateException());
            }
            return eventNames;
        }

        /// <summary>
        /// The body is empty, but callers still evaluate their arguments, such as the
        /// CreateException call in RegisterEventListener's failure path.
        /// </summary>
        public static void Log(string message, params object[] parameters)
        {
        }

        /// <summary>
        /// A null delegate returns without error. A pair of event name and delegate that is already
        /// registered is also ignored.
        /// </summary>
        public void RegisterEventListener(string eventName, Delegate dlg)
        {
            Log("registering event: {0}", eventName);
            if (dlg == null)
            {
                return;
            }
            RegistrationKey key = new RegistrationKey();
            key.Dlg = dlg;
            key.EventName = eventName;
            // RegistrationKey uses default struct equality over its fields, and Delegate equality
            // compares target and method. Two separate delegate instances for the same method on
            // the same object therefore count as one registration.
            if (registrationList.ContainsKey(key))
            {
                return;
            }

            FunctionTypeInfoC funcTypeInfo;
            // funcTypeInfo describes the event's native parameters. It drives the checks below,
            // the native signature, and the later argument conversion.
            ErrorC result = EventManagerFunctions.SkEventManager_getEventType(_eventManagerPtr, eventName, out funcTypeInfo);
            if (result.Success)
            {
                ParameterInfo[] parameterInfos = dlg.Method.GetParameters();
                uint parameterCount = funcTypeInfo.GetNumberOfParameter();
                // A delegate may take fewer parameters than the event but not more. For an event
                // with three parameters, a delegate taking one int passes this check, and one
                // taking four parameters throws.
                if (parameterCount < parameterInfos.Length)
                {
                    throw new DotNetIisuException(string.Format("registration of event listener on event '{0}' failed. Number of parameters ({1}) in delegate does not match event (expected {2}).",
                        eventName, parameterInfos.Length, parameterCount));
                }

                List<Type> nativeParameterTypes = new List<Type>();
                for (uint i = 0; i < parameterInfos.Length; ++i)
                {
                    ParameterInfo parameterInfo = parameterInfos[i];
                    // Values only flow from native code into the delegate, so out parameters are
                    // rejected here.
                    if (parameterInfo.IsOut)
                    {
                        throw new DotNetIisuException(string.Format("registration of event listener on event '{0}' failed. Attribute 'Out' on parameter '{1}' is not supported.",
                            eventName, parameterInfo.Name));
                    }
                    TypeInfoC typeInfo = funcTypeInfo.GetParameterTypeInfo(i);
                    Type managedType;
                    Type nativeType;
                    // Origin.Iisu lets RAWDATA parameters map to object. Arrays come back as
                    // arrays of their element's managed type, such as float[].
                    if (!ManagedDataFactory.GetRelatedManagedType(typeInfo, out managedType, ManagedDataFactory.Origin.Iisu))
                    {
                        throw new DotNetIisuException(string.Format("registration of event listener on event '{0}' failed. Unsupported type '{1} for parameter '{2}'",
                            eventName, typeInfo.Name, parameterInfo.Name));
                    }

                    Type parameterType = parameterInfo.ParameterType;
                    // For an ENUM event parameter, the delegate may declare any enum type, int,
                    // uint or IEnum. In all of these cases the native slot is uint, which
                    // ConvertFromNativeToManaged later turns into the declared type.
                    if (managedType == typeof(IEnum) &&
                        (parameterType.IsSubclassOf(typeof(Enum)) || parameterType == typeof(int) || parameterType == typeof(uint) || parameterType == typeof(IEnum)))
                    {
                        // enumerations are transfered as uint
                        nativeType = typeof(uint);
                    }
                    else
                    {
                        // Outside enums, the delegate's parameter type must equal the mapped type
                        // exactly; for example, a FLOAT_ID parameter declared as double throws.
                        if (managedType != parameterType)
                        {
                            throw new DotNetIisuException(string.Format("registration of event listener on event '{0}' failed. Incompatible type '{1} for parameter '{2}'. expected type '{3}'",
                                eventName, typeInfo.Name, parameterInfo.Name, managedType));
                        }
                        ManagedDataFactory.GetNativeDataStorageTypeInManaged(typeInfo, out nativeType);
                    }

                    // Const-reference parameters arrive as pointers, whatever their inner type,
                    // which matches what GetNativeDataStorageTypeInManaged returns for them.
                    if (typeInfo.IsConstRef)
                    {
                        nativeParameterTypes.Add(typeof(IntPtr));
                    }
                    else
                    {
                        nativeParameterTypes.Add(nativeType);
                    }
                }
                // The native callback still receives every event argument, so the trailing ones
                // that the delegate leaves out keep their place in the signature.
                for (uint i = (uint)parameterInfos.Length; i < parameterCount; ++i)
                {
                    Type nativeType;
                    // Uses the same storage mapping as GetAllPossibleSignatures, so the finished
                    // list can equal one of the keys stored in builtMethods.
                    ManagedDataFactory.GetNativeDataStorageTypeInManaged(funcTypeInfo.GetParameterTypeInfo(i), out nativeType);
                    nativeParameterTypes.Add(nativeType);
                }

                object instance;
                MethodInfo methodInfo;
                // Throws when no callback class exists for this exact list of native types.
                BuildMethod(eventName, nativeParameterTypes, out instance, out methodInfo);

                // ConstructProxyDelegate returns a closure over the user delegate and
                // funcTypeInfo, whose delegate type carries the cdecl attribute for native calls.
                Delegate proxyDelegate = (Delegate)methodInfo.Invoke(instance, new object[] { dlg, funcTypeInfo });
                // A function pointer from Marshal.GetFunctionPointerForDelegate stays callable
                // only while the delegate is reachable, which is why the proxy is stored below.
                IntPtr proxyDelegatePtr = Marshal.GetFunctionPointerForDelegate(proxyDelegate);
                result = EventManagerFunctions.SkEventManager_registerCDeclEventListener(_eventManagerPtr, eventName, proxyDelegatePtr, funcTypeInfo);
                if (result.Success)
                {
                    RegistrationData registrationData = new RegistrationData();
                    registrationData.userDelegate = dlg;
                    registrationData.proxyDelegate = proxyDelegate;
                    registrationData.proxyDelegatePtr = proxyDelegatePtr;
                    registrationData.functionTypeInfo = funcTypeInfo;
                    // Stored only after native registration succeeds, so a failed registration
                    // leaves no entry behind.
                    registrationList.Add(key, registrationData);
                }
            }
            // Reached with a failed result either from the event type lookup or from native
            // registration; the validation errors above throw on their own.
            if (!result.Success)
            {
                Log("exception: {0}", result.CreateException());
                throw new DotNetIisuException(string.Format("registration of event listener on event '{0}' failed", eventName), result.CreateException());
            }
        }

        /// <summary>
        /// Looks up a precompiled callback by parameter-type list and generates no code; the list
        /// must equal a MyTypeCollection key built by GetAllPossibleSignatures.
        /// </summary>
        private void BuildMethod(string eventName, List<Type> dlgParameterTypes, out object o, out MethodInfo mi)
        {
            CommandManagerImpl.MyTypeCollection key = new CommandManagerImpl.MyTypeCollection(dlgParameterTypes);
            CommandManagerImpl.MethodData methodData;
            if (builtMethods.TryGetValue(key, out methodData))
            {
                o = methodData.Obj;
                mi = methodData.MethodInfo;
                return;
            }
            throw new DotNetIisuException("couldn't find pre generated event signature!");
        }

        /// <summary>
        /// Emits C# source in fragments, as one namespace with one class per signature named by
        /// list position. Each class declares a cdecl delegate Dlg and a ConstructProxyDelegate
        /// that packs the arguments into a list and calls CallDelegate. For [int, float], the
        /// declaration reads "delegate void Dlg (global::System.Int32 a1, global::System.Single
        /// a2);".
        /// </summary>
        static private IEnumerable<string> GenerateAllCode(List<CommandManagerImpl.MyTypeCollection> listDlgParameterTypes)
        {
            yield return @"
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

//This code is autogenerated by the project bridges/CodeGen
namespace Iisu.PInvoke
{
";
            // idx follows list order, which LoadAllSignatures depends on when it looks up each
            // class by number.
            int idx = 0;
            foreach (CommandManagerImpl.MyTypeCollection dlgParameterTypes in listDlgParameterTypes)
            {
                yield return @"	internal class DynamicNativeFunctionCallback" + idx + @"
	{
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate void Dlg (";
                // A parameterless signature emits empty parentheses, and the generated proxy then
                // passes an empty list.
                if (dlgParameterTypes.Count > 0)
                {
                    // The global:: prefix stops the generated code from resolving a type name
                    // against the Iisu.PInvoke namespace it sits in.
                    yield return "global::" + dlgParameterTypes[0].ToString() + " a1";

                    for (int i = 1; i < dlgParameterTypes.Count; ++i)
                    {
                        yield return ", global::" + dlgParameterTypes[i].ToString() + " a" + (i + 1);
                    }
                }
                yield return @");

		public Delegate ConstructProxyDelegate(Delegate d, global::Iisu.PInvoke.Interop.FunctionTypeInfoC funcTypeInfo)
		{
			Dlg proxyDlg = delegate(";
                if (dlgParameterTypes.Count > 0)
                {
                    yield return "global::" + dlgParameterTypes[0].ToString() + " a1";

                    for (int i = 1; i < dlgParameterTypes.Count; ++i)
                    {
                        yield return ", global::" + dlgParameterTypes[i].ToString() + " a" + (i + 1);
                    }
                }
                yield return @")
			{
				List<object> objects = new List<object>();";
                // Each argument is boxed into the list in parameter order, so index i in
                // CallDelegate is native argument i.
                for (int i = 0; i < dlgParameterTypes.Count; ++i)
                {
                    yield return @"
				objects.Add(a" + (i + 1) + ");";
                }
                // ManagedDataFactory is internal, so the generated classes only compile inside
                // this assembly.
                yield return @"
				EventManagerImpl.ManagedDataFactory.CallDelegate(objects, d, funcTypeInfo);
				// no need to dispose managed object so far
			};
			return proxyDlg;
		}
	}

";
                idx += 1;
            }
            yield return "}";
        }

        /// <summary>
        /// Emits one standalone class named DynamicNativeFunctionCallback with no index for a
        /// single parameter list, instead of the numbered set that GenerateAllCode produces.
        /// </summary>
        private IEnumerable<string> generateCode(List<Type> dlgParameterTypes)
        {
            yield return @"
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Iisu.PInvoke
{
	public class DynamicNativeFunctionCallback
	{
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate void Dlg(";
            // running native , we generate p / invoke created delegate ( is of type __cdecl)
            if (dlgParameterTypes.Count > 0)
            {
                yield return "global::" + dlgParameterTypes[0].ToString() + " a1";

                for (int i = 1; i < dlgParameterTypes.Count; ++i)
                {
                    yield return ", global::" + dlgParameterTypes[i].ToString() + " a" + (i + 1);
                }
            }
            yield return @");

		public Delegate ConstructProxyDelegate(Delegate d, global::Iisu.PInvoke.Interop.FunctionTypeInfoC funcTypeInfo)
		{
			Dlg proxyDlg = delegate(";
            if (dlgParameterTypes.Count > 0)
            {
                yield return "global::" + dlgParameterTypes[0].ToString() + " a1";

                for (int i = 1; i < dlgParameterTypes.Count; ++i)
                {
                    yield return ", global::" + dlgParameterTypes[i].ToString() + " a" + (i + 1);
                }
            }
            yield return @", global::Iisu.PInvoke.Interop.FunctionTypeInfoC funcTypeInfo)
			{
				List<object> objects = new List<object>();";
            for (int i = 0; i < dlgParameterTypes.Count; ++i)
            {
                yield return @"
				objects.Add(a" + (i + 1) + ");";
            }
            yield return @"
				EventManagerImpl.ManagedDataFactory.CallDelegate(objects, d, funcTypeInfo);
				// no need to dispose managed object so far
			};
			return proxyDlg;
		}
	}
}
";
        }

        /// <summary>
        /// A pair that was never registered is a silent no-op.
        /// </summary>
        public void UnregisterEventListener(string eventName, Delegate dlg)
        {
            RegistrationKey key = new RegistrationKey();
            key.EventName = eventName;
            key.Dlg = dlg;

            RegistrationData registrationData;
            if (registrationList.TryGetValue(key, out registrationData))
            {
                // we found the key, now unregister registered delegate callback
                ErrorC result = EventManagerFunctions.SkEventManager_unregisterCDeclEventListener(_eventManagerPtr, eventName, registrationData.proxyDelegatePtr, registrationData.functionTypeInfo);
                if (!result.Success)
                {
                    throw new DotNetIisuException("iisu Device: UnregisterEventListener failed on event " + eventName, result.CreateException());
                }
                // The entry is removed only after native unregistering succeeds. If the call
                // throws, the proxy stays referenced, and any pointer native code still holds
                // remains valid.
                registrationList.Remove(key);
            }
        }

        /// <summary>
        /// Returns null when native code reports no meta info for the event. The native object is
        /// destroyed in finally once MetaInfoImpl's constructor returns or throws, so the returned
        /// object must not keep using metaInfoPtr.
        /// </summary>
        public IMetaInfo GetMetaInfo(string eventName)
        {
            IntPtr metaInfoPtr;
            ErrorC result = EventManagerFunctions.SkEventManager_getMetaInfo(_eventManagerPtr, eventName, out metaInfoPtr);
            if (!result.Success)
            {
                throw result.CreateException();
            }
            if (metaInfoPtr == IntPtr.Zero)
            {
                return null;
            }
            try
            {
                return new MetaInfoImpl(metaInfoPtr);
            }
            finally
            {
                SkMetaInfoFunctions.iisu_destroyMetaInfo(metaInfoPtr);
            }
        }

        /// <summary>
        /// Wraps the raw uint that native code reports for the event; failures throw the native
        /// error directly.
        /// </summary>
        public IAttributes GetAttributes(string eventName)
        {
            uint attributes;
            ErrorC result = EventManagerFunctions.SkEventManager_getAttributes(_eventManagerPtr, eventName, out attributes);
            if (!result.Success)
            {
                throw result.CreateException();
            }
            return new AttributeImpl(attributes);
        }

        /// <summary>
        /// Shared by every instance; it is written once by LoadAllSignatures and read by
        /// BuildMethod.
        /// </summary>
        internal static Dictionary<CommandManagerImpl.MyTypeCollection, CommandManagerImpl.MethodData> builtMethods = new Dictionary<CommandManagerImpl.MyTypeCollection, CommandManagerImpl.MethodData>();
        /// <summary>
        /// Set at the start of the first LoadAllSignatures call.
        /// </summary>
        static private bool _codeCached = false;
        
        /// <summary>
        /// Populated tyoed collection of registered delegate arguments
        /// </summary> 
        internal struct RegistrationKey
        {
            /// <summary>
            /// Together with EventName, this is compared by default struct equality, making one
            /// registration per delegate and event name.
            /// </summary>
            public Delegate Dlg;
            public string EventName;
            public RegistrationKey(Delegate dlg, string eventName)
            {
                Dlg = dlg;
                EventName = eventName;
            }
        }

        /// <summary>
        /// Data for registration key
        /// </summary>
        internal class RegistrationData
        {
            /// <summary>
            /// The user delegate is kept with its proxy. Referencing proxyDelegate here keeps
            /// proxyDelegatePtr callable, and functionTypeInfo is handed back unchanged at
            /// unregistration.
            /// </summary>
            public Delegate userDelegate;
            /// Noe: to avoid delegate to get garbage collected we keep delegate in memory for the time a delegate is registered
            /// delegate is finalized after end of registration
            // generated delegate for native calls
            public Delegate proxyDelegate;
            // Ptr to generated delagate
            public IntPtr proxyDelegatePtr;
            // fcuntion sutff for current event, belonging to user delegate
            public FunctionTypeInfoC functionTypeInfo;
        }


        /// <summary>
        /// This class holds the real code to be called in more specific it will populate the call back content
        /// </summary>
        internal class DynamicNativeFunctionCallback
        {
            // generated method to populate call back content
            // here type is specific
            public Delegate ConstructProxyDelegate(Delegate d, Interop.FunctionTypeInfoC funcTypeInfo)
            {
                // Hand-written class for an (int, float) signature with the same shape as the
                // generated ones. Because it is nested, its full name is
                // Iisu.PInvoke.EventManagerImpl+DynamicNativeFunctionCallback, which
                // LoadAllSignatures' name lookup does not match.
                Dlg proxyDlg = delegate(int a1, float a2)
                {
                    // Argument order in the list must match the event's parameter order, because
                    // CallDelegate pairs item i with parameter type info i.
                    ManagedDataFactory.CallDelegate(new List<object> { a1, a2 }, d, funcTypeInfo);
                    // no need to dispose managed object so far
                };
                return proxyDlg;
            }

            // define user callback for a specific signature
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            delegate void Dlg(int a1, float a2);
        }


        /// <summary>
        /// This code translates the several native data types to managed representations.
        /// In a second step it will call registered user callbacks.
        /// </summary>
        internal static class ManagedDataFactory
        {
            /// <summary>
            /// Native type id to the managed type that a delegate parameter should declare.
            /// </summary>
            private static Dictionary<TypeInfoDefinition, Type> _matchinDic = new Dictionary<TypeInfoDefinition, Type>();
            /// <summary>
            /// Native type id to the type the value has in the native callback signature; this
            /// starts as a copy of _matchinDic and overrides four entries.
            /// </summary>
            private static Dictionary<TypeInfoDefinition, Type> _nativeDataStorage = new Dictionary<TypeInfoDefinition, Type>();
            /// <summary>
            /// Types whose memory layout is read or copied directly, with Marshal.PtrToStructure
            /// for one value and memcpy for arrays; bool is not in this list.
            /// </summary>
            static internal List<Type> _basicTypes;

            static ManagedDataFactory()
            {
                _basicTypes = new List<Type>(new Type[] {typeof(byte), typeof(short), typeof(int), typeof(long),
                    typeof(sbyte), typeof(ushort), typeof(uint), typeof(ulong), typeof(Byte), typeof(float),
                    typeof(Data.Vertex), typeof(Data.Color4C), typeof(Data.Color4F), typeof(Data.Matrix3), 
                    typeof(Data.Matrix4), typeof(Data.Quaternion), typeof(Data.Vector2), typeof(Data.Vector2i), 
                    typeof(Data.Vector3), typeof(Data.Vector3i), typeof(Data.Vector4),
                });

                _matchinDic.Add(TypeInfoDefinition.VOID_TYPE_ID, typeof(void));
                _matchinDic.Add(TypeInfoDefinition.ENUM_ID, typeof(IEnum));
                _matchinDic.Add(TypeInfoDefinition.INT8T_ID, typeof(sbyte));
                _matchinDic.Add(TypeInfoDefinition.INT16T_ID, typeof(short));
                _matchinDic.Add(TypeInfoDefinition.INT32T_ID, typeof(int));
                _matchinDic.Add(TypeInfoDefinition.INT64T_ID, typeof(long));
                _matchinDic.Add(TypeInfoDefinition.UINT8T_ID, typeof(byte));
                _matchinDic.Add(TypeInfoDefinition.UINT16T_ID, typeof(ushort));
                _matchinDic.Add(TypeInfoDefinition.UINT32T_ID, typeof(uint));
                _matchinDic.Add(TypeInfoDefinition.UINT64T_ID, typeof(ulong));
                // CHAR_ID maps to byte, so a native char parameter must be declared as byte in a
                // delegate.
                _matchinDic.Add(TypeInfoDefinition.CHAR_ID, typeof(byte));
                _matchinDic.Add(TypeInfoDefinition.FLOAT_ID, typeof(float));
                _matchinDic.Add(TypeInfoDefinition.BOOL_ID, typeof(Boolean));
                _matchinDic.Add(TypeInfoDefinition.VERTEX_ID, typeof(Data.Vertex));
                _matchinDic.Add(TypeInfoDefinition.COLOR4C_ID, typeof(Data.Color4C));
                _matchinDic.Add(TypeInfoDefinition.COLOR4F_ID, typeof(Data.Color4F));
                _matchinDic.Add(TypeInfoDefinition.STRING_ID, typeof(string));
                _matchinDic.Add(TypeInfoDefinition.MATRIX3_ID, typeof(Data.Matrix3));
                _matchinDic.Add(TypeInfoDefinition.MATRIX4_ID, typeof(Data.Matrix4));
                _matchinDic.Add(TypeInfoDefinition.QUATERNION_ID, typeof(Data.Quaternion));
                _matchinDic.Add(TypeInfoDefinition.VECTOR2_ID, typeof(Data.Vector2));
                _matchinDic.Add(TypeInfoDefinition.VECTOR2I_ID, typeof(Data.Vector2i));
                _matchinDic.Add(TypeInfoDefinition.VECTOR3_ID, typeof(Data.Vector3));
                _matchinDic.Add(TypeInfoDefinition.VECTOR3I_ID, typeof(Data.Vector3i));
                _matchinDic.Add(TypeInfoDefinition.VECTOR4_ID, typeof(Data.Vector4));
                _matchinDic.Add(TypeInfoDefinition.ERROR_ID, typeof(Error));
                // The key is present with a null type, so lookups for ENUMMAPPER_ID succeed but
                // yield null.
                _matchinDic.Add(TypeInfoDefinition.ENUMMAPPER_ID , null);   // enums which will handled by filter


                // Copies every entry before the overrides below, which change only the native
                // storage form.
                foreach (KeyValuePair<TypeInfoDefinition, Type> entry in _matchinDic)
                {
                    _nativeDataStorage.Add(entry.Key, entry.Value);
                }
                // Strings and errors arrive in the callback as pointers, bools as one byte and
                // enumerations as UInt32; for example, a BOOL_ID argument is declared byte in the
                // native Dlg and becomes bool only during conversion.
                _nativeDataStorage.Remove(TypeInfoDefinition.STRING_ID);
                _nativeDataStorage.Add(TypeInfoDefinition.STRING_ID, typeof(IntPtr));
                _nativeDataStorage.Remove(TypeInfoDefinition.ERROR_ID);
                _nativeDataStorage.Add(TypeInfoDefinition.ERROR_ID, typeof(IntPtr));
                _nativeDataStorage.Remove(TypeInfoDefinition.BOOL_ID);
                _nativeDataStorage.Add(TypeInfoDefinition.BOOL_ID, typeof(byte));
                _nativeDataStorage.Remove(TypeInfoDefinition.ENUM_ID);
                _nativeDataStorage.Add(TypeInfoDefinition.ENUM_ID, typeof(UInt32));
            }

            /// <summary>
            /// Contains checks exact type identity, so an enum or a derived type is never basic.
            /// </summary>
            static public bool IsBasicType(Type type)
            {
                return _basicTypes.Contains(type);
            }
            /// <summary>
            /// This helper and the similar ones below strip the return and const-reference wrappers
            /// before comparing the id, so a const-reference image parameter still counts as an
            /// image.
            /// </summary>
            static public bool IsImage(TypeInfoC typeInfo)
            {
                typeInfo = typeInfo.RemoveReturn();
                typeInfo = typeInfo.RemoveConstRef();
                return typeInfo.TypeID == (uint)TypeInfoDefinition.IMAGE_ID;
            }
            static public bool IsString(TypeInfoC typeInfo)
            {
                typeInfo = typeInfo.RemoveReturn();
                typeInfo = typeInfo.RemoveConstRef();
                return typeInfo.TypeID == (uint)TypeInfoDefinition.STRING_ID;
            }
            static public bool IsEnumerationMapper(TypeInfoC typeInfo)
            {
                typeInfo = typeInfo.RemoveReturn();
                typeInfo = typeInfo.RemoveConstRef();
                return typeInfo.TypeID == (uint)TypeInfoDefinition.ENUMMAPPER_ID;
            }
            static public bool IsEnumeration(TypeInfoC typeInfo)
            {
                typeInfo = typeInfo.RemoveReturn();
                typeInfo = typeInfo.RemoveConstRef();
                return typeInfo.TypeID == (uint)TypeInfoDefinition.ENUM_ID;
            }
            /// <summary>
            /// Unlike the helpers around it, this one strips nothing, so only a return-marked
            /// ERROR_ID matches.
            /// </summary>
            static public bool IsResult(TypeInfoC typeinfo)
            {
                return typeinfo.IsReturn && typeinfo.TypeID == (uint)TypeInfoDefinition.ERROR_ID;
            }
            static public bool IsImageSizer(TypeInfoC typeInfo)
            {
                typeInfo = typeInfo.RemoveReturn();
                typeInfo = typeInfo.RemoveConstRef();
                return typeInfo.TypeID == (uint)TypeInfoDefinition.IMAGESIZER_ID;
            }
            static public bool IsRawData(TypeInfoC typeInfo)
            {
                typeInfo = typeInfo.RemoveReturn();
                typeInfo = typeInfo.RemoveConstRef();
                return typeInfo.TypeID == (uint)TypeInfoDefinition.RAWDATA_ID;
            }

            /// <summary>
            /// Iisu means the value flows from native code into managed code, the only direction
            /// where RAWDATA is accepted.
            /// </summary>
            public enum Origin { Iisu, DotNet };
            /// <summary>
            /// A return-marked error maps straight to Error. Otherwise the return, const-reference
            /// and one array wrapper are removed before the table lookup, and the array is restored
            /// on the result; for example, a const-reference array of FLOAT_ID gives float[].
            /// Returns false for ids that are not in the table.
            /// </summary>
            static public bool GetRelatedManagedType(TypeInfoC typeInfo, out Type type, Origin origin)
            {
                if (typeInfo.IsReturn && typeInfo.TypeID == (uint)TypeInfoDefinition.ERROR_ID)
                {
                    type = typeof(Error);
                    return true;
                }
                typeInfo = typeInfo.RemoveReturn();
                typeInfo = typeInfo.RemoveConstRef();
                bool bIsArray = typeInfo.IsArray;
                if (bIsArray)
                {
                    typeInfo = typeInfo.RemoveArray();
                }

                bool result = _matchinDic.TryGetValue((TypeInfoDefinition)typeInfo.TypeID, out type);
                if (!result && (Origin.Iisu == origin) && (uint)TypeInfoDefinition.RAWDATA_ID == typeInfo.TypeID)
                {
                    // only supported in eventlistenener not in commands (iisu -> .net)
                    result = true;
                    type = typeof(object);
                }

                if (result)
                {
                    if (bIsArray)
                    {
                        // A zero-length instance is created only to obtain the T[] type for the
                        // element type.
                        Array array = Array.CreateInstance(type, 0);
                        type = array.GetType();
                    }
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Gives the type a value has in the native callback signature. Const references and
            /// arrays are always IntPtr, and the bool result only reports whether the inner or
            /// element id is known; for example, STRING_ID gives IntPtr and BOOL_ID gives byte.
            /// </summary>
            static public bool GetNativeDataStorageTypeInManaged(TypeInfoC typeInfo, out Type type)
            {
                typeInfo = typeInfo.RemoveReturn();
                if (typeInfo.IsConstRef)
                {
                    /// only check if internaltype inside constref would be valid
                    Type type2;
                    // The recursion only validates the inner type; its out value is discarded
                    // because a reference is always passed as a pointer.
                    bool ok = GetNativeDataStorageTypeInManaged(typeInfo.RemoveConstRef(), out type2);
                    type = typeof(IntPtr);
                    return ok;
                }
                if (typeInfo.IsArray)
                {
                    typeInfo = typeInfo.RemoveArray();
                    type = typeof(IntPtr);
                    return _nativeDataStorage.ContainsKey((TypeInfoDefinition)typeInfo.TypeID);
                }
                return _nativeDataStorage.TryGetValue((TypeInfoDefinition)typeInfo.TypeID, out type);
            }

            /// <summary>
            /// Turns one boxed callback argument into the delegate's parameter type. An exact match
            /// returns unchanged, pointers are read according to the type info, and by-value bytes
            /// and uints are converted. Any combination that no branch returns for ends in the
            /// exception at the bottom.
            /// </summary>
            internal static object ConvertFromNativeToManaged(object nativeObject, TypeInfoC typeinfo, Type parameterType)
            {
                // Also covers a parameter declared as IntPtr receiving a pointer, and a uint
                // parameter receiving an enumeration by value.
                if (nativeObject.GetType() == parameterType)
                {
                    // this will happen for basic data type, internaltype and ConstArray
                    // those are types which are not represented with IntPtr
                    return nativeObject;
                }
                if (nativeObject.GetType() == typeof(IntPtr))
                {
                    IntPtr ptr = (IntPtr)nativeObject;
                    if (parameterType == typeof(string) && IsString(typeinfo))
                    {
                        return Interop.SkStringFunctions.SkString_ptr(ptr);
                    }
                    // Native bool is one byte, and any nonzero value becomes true.
                    if (parameterType == typeof(bool))
                    {
                        // unfortunately boolean is needed, marshalling doesn't work out of the box,
                        // so we marshalling from byte to bool by hand
                        byte value = (byte)Marshal.PtrToStructure(ptr, typeof(byte));
                        return value != 0;
                    }
                    else if (IsBasicType(parameterType))
                    {
                        // no explicit conversion needed according to marshalling
                        return Marshal.PtrToStructure(ptr, parameterType);
                    }
                    else if (parameterType.IsEnum)
                    {
                        // strict cast, all enumerations are transfered as uint !
                        uint value = (uint)Marshal.PtrToStructure(ptr, typeof(UInt32));
                        return Enum.ToObject(parameterType, value);
                    }
                    else if (parameterType == typeof(IEnum) || parameterType == typeof(object))
                    {
                        // For a parameter declared as object, only ENUM type info takes this
                        // branch; raw data continues to the checks below.
                        if (IsEnumeration(typeinfo))
                        {
                            uint value = (uint)Marshal.PtrToStructure(ptr, typeof(UInt32));
                            return new EnumImpl(value, null);
                        }
                    }
                    if (parameterType == typeof(Error))
                    {
                        return Interop.ErrorC.ConvertError(ptr);
                    }
                    else if (parameterType.IsArray)
                    {
                        Type paramElementType = parameterType.GetElementType();
                        // The array's element type info is used both for the compatibility check
                        // and for converting elements one by one.
                        TypeInfoC internalType = typeinfo.RemoveReturn().RemoveConstRef().RemoveArray();
                        Type internalManagedType;
                        if (!GetRelatedManagedType(internalType, out internalManagedType, ManagedDataFactory.Origin.Iisu))   // remove ConstRef
                        {
                            internalManagedType = null;
                        }

                        // Elements are compatible when the native element type can be assigned to
                        // the parameter's element type. Otherwise they pass when both are value
                        // types of equal marshalled size: a native int array passed to a uint[]
                        // parameter is accepted (4 bytes each) and its bits copied as they are,
                        // while Vector3 into float[] is rejected and ends in the exception.
                        bool bCompatibleTypes = internalManagedType != null && paramElementType.IsAssignableFrom(internalManagedType);
                        // Any incompatibility types for both based on check of compiler ( cast check inside CLS types )
                        // but what about valuetypes and not exactly the same type?
                        if (!bCompatibleTypes && internalManagedType != null && internalManagedType.IsValueType && paramElementType.IsValueType &&
                            Marshal.SizeOf(paramElementType) == Marshal.SizeOf(internalManagedType))
                        {
                            // generics cast check not that intelligent, maybe nother thing in 4.0
                            bCompatibleTypes = true;
                            // From here on, conversion targets the parameter's element type, so
                            // IsBasicType below checks the declared type.
                            internalManagedType = paramElementType;
                        }

                        if (bCompatibleTypes)
                        {
                            // built array in managed world
                            uint elementCount = Interop.SkArrayFunctions.SkArray_getSize(ptr, typeinfo);
                            // Creates the managed array with the element count that native code
                            // reports; an empty native array returns a zero-length array.
                            Array array = Array.CreateInstance(paramElementType, new long[] { elementCount });

                            if (elementCount > 0)
                            {
                                if (IsBasicType(internalManagedType))
                                {
                                    // Total bytes for the block copy; for example, 10 floats give
                                    // 4 × 10 = 40 bytes.
                                    int size = (int)(Marshal.SizeOf(internalManagedType) * elementCount);
                                    IntPtr data = global::Iisu.PInvoke.Interop.SkArrayFunctions.SkArray_getElementPtr(ptr, typeinfo, 0);
                                    // Pinning keeps the garbage collector from moving the array
                                    // while memcpy writes into it, and the handle is released
                                    // immediately afterwards.
                                    GCHandle pinnedArray = GCHandle.Alloc(array, GCHandleType.Pinned);
                                    IntPtr pinnedPointer = Marshal.UnsafeAddrOfPinnedArrayElement(array, 0);
                                    global::Iisu.PInvoke.Interop.IisuFunctions.WindowsFunctions.memcpy(pinnedPointer, data, size);
                                    pinnedArray.Free();
                                }
                                else
                                {
                                    // Other iisu types need special structural conversion like Data::ColorPatch
                                    for (int i = 0; i < elementCount; ++i)
                                    {
                                        // Each element pointer is boxed as IntPtr, so the
                                        // recursive call takes the pointer path using the
                                        // element's type info.
                                        IntPtr elementPtr = global::Iisu.PInvoke.Interop.SkArrayFunctions.SkArray_getElementPtr(ptr, typeinfo, i);
                                        object element = ConvertFromNativeToManaged(elementPtr, internalType, internalManagedType);
                                        array.SetValue(element, i);
                                    }
                                }
                            }
                            return array;
                        }
                    }
                    else if (IsRawData(typeinfo))
                    {
                        // RawDataCpp is read from the pointer; its embedded type descriptor
                        // selects the managed type, and its Data pointer is then converted
                        // recursively with that descriptor.
                        RawDataCpp rawData = (RawDataCpp)Marshal.PtrToStructure(ptr, typeof(RawDataCpp));
                        Type paramElementType;
                        if (GetRelatedManagedType(rawData.Type.TypeID, out paramElementType, ManagedDataFactory.Origin.Iisu))
                        {
                            return ConvertFromNativeToManaged(rawData.Data, rawData.Type.TypeID, paramElementType);
                        }
                    }
                    else
                    {
                        if (parameterType == typeof(Data.Skeleton))
                        {
                            // The skeleton struct is read from the buffer that SkArray_getPtr
                            // returns for ptr, not from ptr itself.
                            Data.Skeleton skeleton = (Data.Skeleton)Marshal.PtrToStructure(
                                global::Iisu.PInvoke.Interop.SkArrayFunctions.SkArray_getPtr(ptr, typeinfo),
                                typeof(Data.Skeleton));
                            return skeleton;
                        }
                        else if (IsImage(typeinfo))
                        {
                            return new ImageImpl(ptr, false);
                        }
                        else if (parameterType.IsValueType)
                        {
                            // Any other value type behind a pointer is copied with its marshalled
                            // layout.
                            return Marshal.PtrToStructure(ptr, parameterType);
                        }
                    }
                }
                else
                {
                    // By-value bools come in as byte because of the BOOL_ID storage override.
                    if (parameterType == typeof(bool) && nativeObject is byte)
                    {
                        // unfortunately boolean is needed, marshalling doesn't work out of the box,
                        // so another marshalling from byte to bool by hand due to packaging and
                        // preventing unmanaged debug heap error messages
                        byte value = (byte)nativeObject;
                        return value != 0;
                    }
                    // Enumerations passed by value come in as a uint.
                    if (nativeObject is uint && IsEnumeration(typeinfo))
                    {
                        uint value = (uint)nativeObject;
                        if (parameterType.IsEnum)
                            return Enum.ToObject(parameterType, value);
                        // Unchecked conversion reinterprets the bits, so 4294967295 becomes -1.
                        if (parameterType == typeof(int))
                            return (int)value;
                        if (parameterType == typeof(IEnum))
                            return new EnumImpl(value, null);
                    }
                }
                // Reached whenever no branch above produced a value, including incompatible arrays
                // and unknown raw data types.
                throw new DotNetIisuException(string.Format("Unexpected native type '{0}' received while expecting type '{1}' inside event listener",
                    nativeObject.GetType(), parameterType));
            }

            /// <summary>
            /// Converts only the first N arguments, where N is the delegate's parameter count,
            /// which registration keeps at or below the event's count; extra trailing arguments are
            /// dropped. DynamicInvoke wraps exceptions thrown by the delegate in
            /// TargetInvocationException.
            /// </summary>
            public static void CallDelegate(List<object> nativeObjects, Delegate dlg, FunctionTypeInfoC funcTypeInfo)
            {
                List<object> parameterList = new List<object>();

                ParameterInfo[] parameterListInfo = dlg.Method.GetParameters();
                for (int i = 0; i < parameterListInfo.Length; ++i)
                {
                    TypeInfoC typeInfo = funcTypeInfo.GetParameterTypeInfo((uint)i);
                    object param = ConvertFromNativeToManaged(nativeObjects[i], typeInfo, parameterListInfo[i].ParameterType);
                    parameterList.Add(param);
                }
                dlg.DynamicInvoke(parameterList.ToArray());
            }

            /// <summary>
            /// for internal marshalling purpose only
            /// </summary>            
            internal struct RawDataCpp
            {
                /// <summary>
                /// C# structs default to sequential layout, so the field order here must match the
                /// native raw data record; Counter is not read in this code.
                /// </summary>
                public IntPtr Data;
                public TypeInfoCpp Type;
                public IntPtr Counter;
            }
        }
    }
}

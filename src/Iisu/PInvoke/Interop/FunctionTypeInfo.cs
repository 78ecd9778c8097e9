using System;
using System.Runtime.InteropServices;

namespace Iisu.PInvoke.Interop
{
    /// <summary>
    /// Wraps a function type id; every property calls into the native SDK with that id.
    /// </summary>
    struct FunctionTypeInfoC
    {
        /// <summary>
        /// Shared descriptor for the void(string, id) signature, named AllEvents.
        /// </summary>
        public static FunctionTypeInfoC AllEvents = new FunctionTypeInfoC(FunctionTypeInfoDefinition.FUNCTION_VOID_STRING_ID);
        FunctionTypeInfoDefinition _functionTypeInfoID;

        /// Function type identifier
        public UInt32 TypeID
        {
            get
            {
                // The id is cast to UInt32 for every native call, so the enum's values must match
                // the native ids.
                return FunctionTypeInfoFunctions.SkFunctionTypeInfo_getTypeID((UInt32)_functionTypeInfoID);
            }
        }

        /// Function name
        public string Name
        {
            get
            {
                return FunctionTypeInfoFunctions.SkFunctionTypeInfo_getName((UInt32)_functionTypeInfoID);
            }
        }

        /// <summary>
        /// Get the type info of the function returned type.
        /// </summary>
        public TypeInfoC GetReturnTypeInfo()
        {
            return FunctionTypeInfoFunctions.SkFunctionTypeInfo_getReturnTypeInfo((UInt32)_functionTypeInfoID);
        }

        /// <summary>
        /// Get the number of parameters of the function.
        /// </summary>
        public UInt32 GetNumberOfParameter()
        {
            return FunctionTypeInfoFunctions.SkFunctionTypeInfo_getNumberOfParameter((UInt32)_functionTypeInfoID);
        }

        /// <summary>
        /// Get the type info of the specified function parameter type.
        /// </summary>
        public TypeInfoC GetParameterTypeInfo(UInt32 paramID)
        {
            return FunctionTypeInfoFunctions.SkFunctionTypeInfo_getParameterTypeInfo((UInt32)_functionTypeInfoID, paramID);
        }

        /// <summary>
        /// Internal, so only this assembly chooses which function type ids get wrapped.
        /// </summary>
        internal FunctionTypeInfoC(FunctionTypeInfoDefinition id)
        {
            _functionTypeInfoID = id;
        }

    }

    /// <summary>
    /// Managed entry points into iisuSDK.dll; the stdcall and ANSI settings must match the native
    /// exports.
    /// </summary>
    class FunctionTypeInfoFunctions
    {
        /// <summary>
        /// Get the type info of the function returned type.
        /// </summary>
        [DllImport("iisuSDK.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern TypeInfoC SkFunctionTypeInfo_getReturnTypeInfo(UInt32 functionTypeInfo);

        /// <summary>
        /// Get the number of parameters of the function.
        /// </summary>
        [DllImport("iisuSDK.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 SkFunctionTypeInfo_getNumberOfParameter(UInt32 functionTypeInfo);

        /// <summary>
        /// Get the type info of the specified function parameter type.
        /// </summary>
        [DllImport("iisuSDK.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern TypeInfoC SkFunctionTypeInfo_getParameterTypeInfo(UInt32 functionTypeInfo, UInt32 paramID);

        /// <summary>
        /// Get the function type identifier.
        /// </summary>
        [DllImport("iisuSDK.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 SkFunctionTypeInfo_getTypeID(UInt32 functionTypeInfo);

        /// <summary>
        /// Get the name of a function.
        /// </summary>
        [DllImport("iisuSDK.dll", EntryPoint = "SkFunctionTypeInfo_getName", CallingConvention = CallingConvention.StdCall)]
        private static extern void SkFunctionTypeInfo_getName1(UInt32 functionTypeInfo, IntPtr name);
        public static string SkFunctionTypeInfo_getName(UInt32 functionTypeInfo)
        {
            // Unlike the parameter getter, there is no try/finally here, so an exception before
            // destroy leaves the native string unreleased.
            IntPtr name = SkStringFunctions.iisu_createString();

            SkFunctionTypeInfo_getName1(functionTypeInfo, name);
            // The value is copied to a managed string before the native buffer is destroyed.
            string value = SkStringFunctions.SkString_ptr(name);

            SkStringFunctions.iisu_destroyString(name);

            return value;
        }
    }
}

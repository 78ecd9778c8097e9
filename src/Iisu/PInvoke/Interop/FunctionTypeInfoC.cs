/*
 * Lightweight view of a native function type that stores only a numeric id. On every access it
 * asks the native library for the type id, name, return type, parameter count or a parameter's
 * type.
 */
using System;
using System.Runtime.InteropServices;

namespace Iisu.PInvoke.Interop
{
    /// <summary>
    /// Interop - A struct that contains information about a function type from framework.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct FunctionTypeInfoC
    {
        private FunctionTypeInfoDefinition _functionTypeInfoID;

        internal FunctionTypeInfoC(FunctionTypeInfoDefinition id)
        {
            _functionTypeInfoID = id;
        }

        public UInt32 TypeID { get { return FunctionTypeInfoFunctions.SkFunctionTypeInfo_getTypeID((uint)_functionTypeInfoID); } }
        public string Name { get { return FunctionTypeInfoFunctions.SkFunctionTypeInfo_getName((uint)_functionTypeInfoID); } }
        
        public TypeInfoC GetReturnTypeInfo()
        {
            return FunctionTypeInfoFunctions.SkFunctionTypeInfo_getReturnTypeInfo((uint)_functionTypeInfoID);
        }

        public uint GetNumberOfParameter()
        {
            return FunctionTypeInfoFunctions.SkFunctionTypeInfo_getNumberOfParameter((uint)_functionTypeInfoID);
        }

        public TypeInfoC GetParameterTypeInfo(uint paramID)
        {
            return FunctionTypeInfoFunctions.SkFunctionTypeInfo_getParameterTypeInfo((uint)_functionTypeInfoID, paramID);
        }
        
        /// <summary>
        /// Shared descriptor built from the id of the function type that takes a string and returns
        /// nothing.
        /// </summary>
        public static FunctionTypeInfoC AllEvents = new FunctionTypeInfoC(FunctionTypeInfoDefinition.FUNCTION_VOID_STRING_ID);
    }
}

/*
 * Adapts managed delegates to native callbacks: each DynamicNativeFunctionCallbackN class declares
 * one cdecl delegate type Dlg with a fixed native parameter list and, in ConstructProxyDelegate,
 * wraps the target delegate in a Dlg instance. When native code invokes the proxy, the lambda
 * boxes the received arguments into a List<object> in declaration order and passes the list, the
 * target delegate and the FunctionTypeInfoC to EventManagerImpl.ManagedDataFactory.CallDelegate.
 * The classes differ only in the Dlg signature, from no parameters up to four. Pointer arguments
 * are passed on as raw IntPtr values without being read here.
 */
using System;
using System.Collections.Generic;
using Iisu;
using System.Runtime.InteropServices;
using Iisu.PInvoke.Interop;

namespace Iisu.PInvoke
{
    internal class DynamicNativeFunctionCallback0 
    {

        /// <summary>
        /// The returned delegate captures d and funcTypeInfo in its closure; if it is marshaled to
        /// a native function pointer, a reference to it must be kept while native code may call it,
        /// because the function pointer alone does not keep the delegate from being garbage
        /// collected.
        /// </summary>
        public Delegate ConstructProxyDelegate(Delegate d, FunctionTypeInfoC funcTypeInfo)
        {
            var dlg = new Dlg((a1) => {
                var args = new List<object>() { 
                    a1
                };
                // Index 0 of args corresponds to the first native parameter, boxed as IntPtr.
                EventManagerImpl.ManagedDataFactory.CallDelegate(args, d, funcTypeInfo);
            });
            return dlg;
        }

        /// <summary>
        /// Cdecl makes the marshaled pointer follow the C calling convention; the delegate
        /// marshaling default is stdcall on 32-bit Windows, and a mismatch there leaves the stack
        /// unbalanced.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void Dlg(IntPtr a1);
    }

    internal class DynamicNativeFunctionCallback1 
    {

        public Delegate ConstructProxyDelegate(Delegate d, FunctionTypeInfoC funcTypeInfo)
        {
            var dlg = new Dlg((a1) => {
                var args = new List<object>() { 
                    a1
                };
                EventManagerImpl.ManagedDataFactory.CallDelegate(args, d, funcTypeInfo);
            });
            return dlg;
        }

        /// <summary>
        /// byte arrives unsigned, 0 to 255, and is boxed as System.Byte; callback 13 has the same
        /// single-argument shape with a signed value.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void Dlg(byte a1);
    }

    internal class DynamicNativeFunctionCallback2 
    {

        public Delegate ConstructProxyDelegate(Delegate d, FunctionTypeInfoC funcTypeInfo)
        {
            var dlg = new Dlg(() => {
                // With no native arguments an empty list is still passed, so CallDelegate receives
                // a list with zero elements rather than null.
                List<object> args = new List<object>();
                EventManagerImpl.ManagedDataFactory.CallDelegate(args, d, funcTypeInfo);
            });
            return dlg;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void Dlg();
    }

    internal class DynamicNativeFunctionCallback3 
    {

        public Delegate ConstructProxyDelegate(Delegate d, FunctionTypeInfoC funcTypeInfo)
        {
            var dlg = new Dlg((a1, a2) => {
                var args = new List<object>() { 
                    a1, a2
                };
                EventManagerImpl.ManagedDataFactory.CallDelegate(args, d, funcTypeInfo);
            });
            return dlg;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void Dlg(IntPtr a1, IntPtr a2);
    }

    internal class DynamicNativeFunctionCallback4 
    {

        public Delegate ConstructProxyDelegate(Delegate d, FunctionTypeInfoC funcTypeInfo)
        {
            var dlg = new Dlg((a1) => {
                var args = new List<object>() { 
                    a1
                };
                EventManagerImpl.ManagedDataFactory.CallDelegate(args, d, funcTypeInfo);
            });
            return dlg;
        }

        /// <summary>
        /// Same single-argument shape as callbacks 0 and 10, but args[0] is boxed as Int32 here, as
        /// IntPtr there and as UInt32 in callback 10.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void Dlg(int a1);
    }

    internal class DynamicNativeFunctionCallback5 
    {

        public Delegate ConstructProxyDelegate(Delegate d, FunctionTypeInfoC funcTypeInfo)
        {
            var dlg = new Dlg((a1, a2, a3) => {
                var args = new List<object>() { 
                    a1, a2, a3
                };
                EventManagerImpl.ManagedDataFactory.CallDelegate(args, d, funcTypeInfo);
            });
            return dlg;
        }

        /// <summary>
        /// Two pointer-sized values followed by one byte; the boxed element types keep that
        /// difference, giving args as [IntPtr, IntPtr, Byte].
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void Dlg(IntPtr a1, IntPtr a2, byte a3);
    }

    internal class DynamicNativeFunctionCallback6 
    {

        public Delegate ConstructProxyDelegate(Delegate d, FunctionTypeInfoC funcTypeInfo)
        {
            var dlg = new Dlg((a1, a2) => {
                var args = new List<object>() { 
                    a1, a2
                };
                EventManagerImpl.ManagedDataFactory.CallDelegate(args, d, funcTypeInfo);
            });
            return dlg;
        }

        /// <summary>
        /// An int followed by a pointer, the reverse order of callback 16, so the two are not
        /// interchangeable though both take two arguments.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void Dlg(int a1, IntPtr a2);
    }

    internal class DynamicNativeFunctionCallback7 
    {

        public Delegate ConstructProxyDelegate(Delegate d, FunctionTypeInfoC funcTypeInfo)
        {
            var dlg = new Dlg((a1, a2) => {
                var args = new List<object>() { 
                    a1, a2
                };
                EventManagerImpl.ManagedDataFactory.CallDelegate(args, d, funcTypeInfo);
            });
            return dlg;
        }

        /// <summary>
        /// args becomes [Int32, Byte], for example 7 and 1 when native code passes those values.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void Dlg(int a1, byte a2);
    }

    internal class DynamicNativeFunctionCallback8 
    {

        public Delegate ConstructProxyDelegate(Delegate d, FunctionTypeInfoC funcTypeInfo)
        {
            var dlg = new Dlg((a1, a2, a3) => {
                var args = new List<object>() { 
                    a1, a2, a3
                };
                EventManagerImpl.ManagedDataFactory.CallDelegate(args, d, funcTypeInfo);
            });
            return dlg;
        }

        /// <summary>
        /// a3 is received as a 32-bit single and boxed as System.Single, not widened to double.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void Dlg(IntPtr a1, IntPtr a2, float a3);
    }

    internal class DynamicNativeFunctionCallback9 
    {

        public Delegate ConstructProxyDelegate(Delegate d, FunctionTypeInfoC funcTypeInfo)
        {
            var dlg = new Dlg((a1, a2, a3) => {
                var args = new List<object>() { 
                    a1, a2, a3
                };
                EventManagerImpl.ManagedDataFactory.CallDelegate(args, d, funcTypeInfo);
            });
            return dlg;
        }

        /// <summary>
        /// Three pointer-sized arguments, each boxed as IntPtr in the same order.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void Dlg(IntPtr a1, IntPtr a2, IntPtr a3);
    }

    internal class DynamicNativeFunctionCallback10 
    {

        public Delegate ConstructProxyDelegate(Delegate d, FunctionTypeInfoC funcTypeInfo)
        {
            var dlg = new Dlg((a1) => {
                var args = new List<object>() { 
                    a1
                };
                EventManagerImpl.ManagedDataFactory.CallDelegate(args, d, funcTypeInfo);
            });
            return dlg;
        }

        /// <summary>
        /// UInt32 keeps values above Int32.MaxValue positive, so 3000000000 arrives as that number
        /// rather than as a negative int.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void Dlg(UInt32 a1);
    }

    internal class DynamicNativeFunctionCallback11 
    {

        public Delegate ConstructProxyDelegate(Delegate d, FunctionTypeInfoC funcTypeInfo)
        {
            var dlg = new Dlg((a1, a2) => {
                var args = new List<object>() { 
                    a1, a2
                };
                EventManagerImpl.ManagedDataFactory.CallDelegate(args, d, funcTypeInfo);
            });
            return dlg;
        }

        /// <summary>
        /// Unsigned 32-bit value followed by an unsigned byte; args becomes [UInt32, Byte].
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void Dlg(UInt32 a1, byte a2);
    }

    internal class DynamicNativeFunctionCallback12 
    {

        public Delegate ConstructProxyDelegate(Delegate d, FunctionTypeInfoC funcTypeInfo)
        {
            var dlg = new Dlg((a1, a2) => {
                var args = new List<object>() { 
                    a1, a2
                };
                EventManagerImpl.ManagedDataFactory.CallDelegate(args, d, funcTypeInfo);
            });
            return dlg;
        }

        /// <summary>
        /// Two 32-bit signed values, boxed as Int32 in the order received.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void Dlg(int a1, int a2);
    }

    internal class DynamicNativeFunctionCallback13 
    {

        public Delegate ConstructProxyDelegate(Delegate d, FunctionTypeInfoC funcTypeInfo)
        {
            var dlg = new Dlg((a1) => {
                var args = new List<object>() { 
                    a1
                };
                EventManagerImpl.ManagedDataFactory.CallDelegate(args, d, funcTypeInfo);
            });
            return dlg;
        }

        /// <summary>
        /// sbyte covers -128 to 127; a native value with the high bit set, such as 0xFF, arrives as
        /// -1 here but as 255 through callback 1.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void Dlg(sbyte a1);
    }

    internal class DynamicNativeFunctionCallback14 
    {

        public Delegate ConstructProxyDelegate(Delegate d, FunctionTypeInfoC funcTypeInfo)
        {
            var dlg = new Dlg((a1, a2) => {
                var args = new List<object>() { 
                    a1, a2
                };
                EventManagerImpl.ManagedDataFactory.CallDelegate(args, d, funcTypeInfo);
            });
            return dlg;
        }

        /// <summary>
        /// Two signed bytes, boxed as SByte, so args holds [SByte, SByte].
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void Dlg(sbyte a1, sbyte a2);
    }

    internal class DynamicNativeFunctionCallback15 
    {

        public Delegate ConstructProxyDelegate(Delegate d, FunctionTypeInfoC funcTypeInfo)
        {
            var dlg = new Dlg((a1, a2, a3, a4) => {
                var args = new List<object>() { 
                    a1, a2, a3, a4
                };
                EventManagerImpl.ManagedDataFactory.CallDelegate(args, d, funcTypeInfo);
            });
            return dlg;
        }

        /// <summary>
        /// Four pointer-sized arguments, the most any Dlg here takes; args then has four elements.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void Dlg(IntPtr a1, IntPtr a2, IntPtr a3, IntPtr a4);
    }

    internal class DynamicNativeFunctionCallback16 
    {

        public Delegate ConstructProxyDelegate(Delegate d, FunctionTypeInfoC funcTypeInfo)
        {
            var dlg = new Dlg((a1, a2) => {
                var args = new List<object>() { 
                    a1, a2
                };
                EventManagerImpl.ManagedDataFactory.CallDelegate(args, d, funcTypeInfo);
            });
            return dlg;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void Dlg(IntPtr a1, int a2);
    }

    internal class DynamicNativeFunctionCallback17 
    {

        public Delegate ConstructProxyDelegate(Delegate d, FunctionTypeInfoC funcTypeInfo)
        {
            var dlg = new Dlg((a1, a2, a3) => {
                var args = new List<object>() { 
                    a1, a2, a3
                };
                EventManagerImpl.ManagedDataFactory.CallDelegate(args, d, funcTypeInfo);
            });
            return dlg;
        }

        /// <summary>
        /// Pointer, int, pointer; args keeps that order, so only index 1 holds an Int32.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void Dlg(IntPtr a1, int a2, IntPtr a3);
    }

    internal class DynamicNativeFunctionCallback18 
    {

        public Delegate ConstructProxyDelegate(Delegate d, FunctionTypeInfoC funcTypeInfo)
        {
            var dlg = new Dlg((a1, a2, a3, a4) => {
                var args = new List<object>() { 
                    a1, a2, a3, a4
                };
                EventManagerImpl.ManagedDataFactory.CallDelegate(args, d, funcTypeInfo);
            });
            return dlg;
        }

        /// <summary>
        /// Pointer and int arguments alternate, so indices 1 and 3 of args hold Int32 values and 0
        /// and 2 hold IntPtr values.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void Dlg(IntPtr a1, int a2, IntPtr a3, int a4);
    }

    internal class DynamicNativeFunctionCallback19 
    {

        public Delegate ConstructProxyDelegate(Delegate d, FunctionTypeInfoC funcTypeInfo)
        {
            var dlg = new Dlg((a1, a2) => {
                var args = new List<object>() { 
                    a1, a2
                };
                EventManagerImpl.ManagedDataFactory.CallDelegate(args, d, funcTypeInfo);
            });
            return dlg;
        }

        /// <summary>
        /// A pointer followed by a signed byte, boxed as [IntPtr, SByte].
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void Dlg(IntPtr a1, sbyte a2);
    }

    internal class DynamicNativeFunctionCallback20 
    {

        public Delegate ConstructProxyDelegate(Delegate d, FunctionTypeInfoC funcTypeInfo)
        {
            var dlg = new Dlg((a1, a2, a3) => {
                var args = new List<object>() { 
                    a1, a2, a3
                };
                EventManagerImpl.ManagedDataFactory.CallDelegate(args, d, funcTypeInfo);
            });
            return dlg;
        }

        /// <summary>
        /// A pointer followed by two signed bytes, each kept as SByte in the order received.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void Dlg(IntPtr a1, sbyte a2, sbyte a3);
    }
}

/*
 * Wraps a managed delegate in a cdecl delegate taking a pointer and two signed bytes; each native
 * call forwards the three values as a list, with the function type info, to CallDelegate.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Iisu.PInvoke.Interop;

namespace Iisu.PInvoke {
  internal class DynamicNativeFunctionCallback20 {
    public Delegate ConstructProxyDelegate(Delegate d, FunctionTypeInfoC funcTypeInfo) {
      Dlg proxyDlg = delegate(nint a1, sbyte a2, sbyte a3) { EventManagerImpl.ManagedDataFactory.CallDelegate(new List<object> { a1, a2, a3 }, d, funcTypeInfo); };
      return proxyDlg;
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Dlg(nint a1, sbyte a2, sbyte a3);
  }
}

/*
 * Wraps a managed delegate in a cdecl delegate taking a short followed by a pointer; each native
 * call forwards both values as a list, with the function type info, to CallDelegate.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Iisu.PInvoke.Interop;

namespace Iisu.PInvoke {
  internal class DynamicNativeFunctionCallback23 {
    public Delegate ConstructProxyDelegate(Delegate d, FunctionTypeInfoC funcTypeInfo) {
      Dlg proxyDlg = delegate(short a1, nint a2) { EventManagerImpl.ManagedDataFactory.CallDelegate(new List<object> { a1, a2 }, d, funcTypeInfo); };
      return proxyDlg;
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Dlg(short a1, nint a2);
  }
}

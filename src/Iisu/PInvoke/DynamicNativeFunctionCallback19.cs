/*
 * Wraps a managed delegate in a cdecl delegate that native code can call with a pointer and a
 * signed byte; each call puts both in a list and forwards them with the type info to CallDelegate.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Iisu.PInvoke.Interop;

namespace Iisu.PInvoke {
	internal class DynamicNativeFunctionCallback19 {
		public Delegate ConstructProxyDelegate(Delegate d, FunctionTypeInfoC funcTypeInfo) {
			Dlg proxyDlg = delegate(nint a1, sbyte a2) { EventManagerImpl.ManagedDataFactory.CallDelegate(new List<object> { a1,a2 }, d, funcTypeInfo); };
			return proxyDlg;
		}

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void Dlg(nint a1, sbyte a2);
	}
}

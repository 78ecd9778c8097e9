/*
 * Wraps a managed delegate in a cdecl delegate that takes a single short; each native call
 * forwards it as a one-element list, with the function type info, to CallDelegate.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Iisu.PInvoke.Interop;

namespace Iisu.PInvoke {
	internal class DynamicNativeFunctionCallback22 {
		public Delegate ConstructProxyDelegate(Delegate d, FunctionTypeInfoC funcTypeInfo) {
			Dlg proxyDlg = delegate(short a1) { EventManagerImpl.ManagedDataFactory.CallDelegate(new List<object> { a1 }, d, funcTypeInfo); };
			return proxyDlg;
		}

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void Dlg(short a1);
	}
}

/*
 * Wraps a managed delegate in a cdecl delegate taking a pointer, two ints and a uint; each native
 * call forwards the four values in order, with the function type info, to CallDelegate.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Iisu.PInvoke.Interop;

namespace Iisu.PInvoke {
	internal class DynamicNativeFunctionCallback27 {
		public Delegate ConstructProxyDelegate(Delegate d, FunctionTypeInfoC funcTypeInfo) {
			Dlg proxyDlg = delegate(nint a1, int a2, int a3, uint a4) { EventManagerImpl.ManagedDataFactory.CallDelegate(new List<object> { a1,a2,a3,a4 }, d, funcTypeInfo); };
			return proxyDlg;
		}

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void Dlg(nint a1, int a2, int a3, uint a4);
	}
}

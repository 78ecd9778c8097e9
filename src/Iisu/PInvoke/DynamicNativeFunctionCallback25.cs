/*
 * Wraps a managed delegate in a cdecl delegate taking two pointers, an int and two more pointers;
 * each native call forwards the five values in order, with the function type info, to
 * CallDelegate.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Iisu.PInvoke.Interop;

namespace Iisu.PInvoke {
	internal class DynamicNativeFunctionCallback25 {
		public Delegate ConstructProxyDelegate(Delegate d, FunctionTypeInfoC funcTypeInfo) {
			Dlg proxyDlg = delegate(nint a1, nint a2, int a3, nint a4, nint a5) { EventManagerImpl.ManagedDataFactory.CallDelegate(new List<object> { a1,a2,a3,a4,a5 }, d, funcTypeInfo); };
			return proxyDlg;
		}

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void Dlg(nint a1, nint a2, int a3, nint a4, nint a5);
	}
}

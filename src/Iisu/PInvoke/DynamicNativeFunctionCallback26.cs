/*
 * Wraps a managed delegate in a cdecl delegate taking two pointers and a uint; each native call
 * forwards the three values as a list, with the function type info, to CallDelegate.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Iisu.PInvoke.Interop;

namespace Iisu.PInvoke {
	internal class DynamicNativeFunctionCallback26 {
		public Delegate ConstructProxyDelegate(Delegate d, FunctionTypeInfoC funcTypeInfo) {
			Dlg proxyDlg = delegate(nint a1, nint a2, uint a3) { EventManagerImpl.ManagedDataFactory.CallDelegate(new List<object> { a1,a2,a3 }, d, funcTypeInfo); };
			return proxyDlg;
		}

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void Dlg(nint a1, nint a2, uint a3);
	}
}

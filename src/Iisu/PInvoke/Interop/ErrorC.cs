/*
 * Reads native error records in two ways. ErrorC mirrors a fixed-size status block, with the code
 * at its start and ANSI message text from byte 8. ConvertError walks a pointer-linked chain of
 * native error objects and builds managed Error objects from it.
 */
using System;
using System.Runtime.InteropServices;

namespace Iisu.PInvoke.Interop
{
	[StructLayout(LayoutKind.Explicit)]
	internal struct ErrorC
	{
		[FieldOffset(0)]
		ErrorCodes _errorCode;
		[FieldOffset(4)]
		int _moduleID;

		[FieldOffset(8)]
		byte _message;

		[FieldOffset(1031)]
		byte _messageEnd;

		public bool Success { get { return (_errorCode == ErrorCodes.Success); } }
		public ErrorCodes ErrorCode { get { return _errorCode; } }
		public string Message
		{
			get
			{
				// Pins a boxed copy of this struct so its address stays fixed while the text is
				// read from offset 8, then frees the handle.
				GCHandle h = GCHandle.Alloc(this, GCHandleType.Pinned);
				System.IntPtr p = h.AddrOfPinnedObject();
				long p1 = p.ToInt64() + 8;
				string s = Marshal.PtrToStringAnsi(new System.IntPtr(p1));
				h.Free();
				return s;
			}
		}

		public IisuException CreateException()
		{
			return new NativeIisuException(Message, ErrorCode);
		}

		public override string ToString()
		{
			return string.Format("[ResultC] Success:{0} ErrorCode:{1} Message:\"{2}\"",
				this.Success,
				this.ErrorCode,
				this.Message);
		}

		// This structure MUST be in sync with the C++ _error equivalent
		private struct ErrorMessageCpp
		{
			public SkStringCpp Description;
		}
		// This structure MUST be in sync with the C++ _error equivalent
		private struct ErrorCpp
		{
			IntPtr destructorPtr;
			public ErrorMessageCpp Message;
			public UInt32 Module;
			public UInt32 Code;
			public Boolean Success;
			public IntPtr Child;
		}
		static public Error ConvertError(System.IntPtr ptr)
		{
			// Recursion stops at a zero Child pointer, so a chain of three native errors yields
			// Error objects nested three deep, with the innermost built first.
			if (ptr == System.IntPtr.Zero) return null;
			ErrorCpp errCpp = (ErrorCpp)Marshal.PtrToStructure(ptr, typeof(ErrorCpp));
			Error err = ErrorC.ConvertError(errCpp.Child);
			string message = Marshal.PtrToStringAnsi(errCpp.Message.Description.ptr);
			return new Error((ErrorCodes)errCpp.Code, errCpp.Module, message, err);
		}
	}

}

using System;
using System.Runtime.InteropServices;

namespace Iisu.PInvoke.Interop
{
    /// <exclude/>
    [StructLayout(LayoutKind.Explicit)]
    internal struct ErrorC
    {
        /// <summary>
        /// Managed mirror of the native error object; the leading pointer stands in for its vtable,
        /// so field order must match the native layout.
        /// </summary>
        struct ErrorCpp
        {
            IntPtr destructorPtr;
            public ErrorMessageCpp Message;
            public uint Module;
            public uint Code;
            public bool Success;
            public IntPtr Child;
        }

        struct ErrorMessageCpp
        {
            public SkStringCpp Description;
        }


        /// <summary>
        /// Explicit layout: error code at byte 0, module at 4, message text from byte 8 to byte
        /// 1031, so the struct is 1032 bytes.
        /// </summary>
        [FieldOffset(0)]
        ErrorCodes _errorCode;
        [FieldOffset(4)]
        int _moduleID;
        [FieldOffset(8)]
        byte _message;
        /// <summary>
        /// Placing a byte at offset 1031 forces the struct size out to 1032 bytes, so the text
        /// buffer is covered by the struct without a field for each byte.
        /// </summary>
        [FieldOffset(1031)]
        byte _messageEnd;

        public bool Success
        {
            get { return (_errorCode == ErrorCodes.Success); }
        }

        public ErrorCodes ErrorCode
        {
            get { return _errorCode; }
        }

        public string Message
        {
            get
            {
                // The struct is pinned so its address stays fixed while the ANSI text at offset 8
                // is read; the handle is freed right after.
                GCHandle gc = GCHandle.Alloc(this, GCHandleType.Pinned);
                IntPtr p = gc.AddrOfPinnedObject();
                // Adding 8 skips the 4-byte code and 4-byte module fields to reach the text.
                long pl = p.ToInt64() + 8;
                string str = Marshal.PtrToStringAnsi(new IntPtr(pl));
                gc.Free();
                return str;
            }
        }

        public IisuException CreateException()
        {
            return new NativeIisuException(this.Message, this.ErrorCode);
        }

        public override string ToString()
        {
            return "[ResultC] Success:" + Success + " ErrorCode:" + ErrorCode + " Message:\"" + Message + "\"";
        }

        /// <summary>
        /// Walks the native error chain recursively through Child and returns null for a null
        /// pointer, so the innermost error ends the recursion.
        /// </summary>
        public static Error ConvertError(IntPtr ptr)
        {

            if (ptr == IntPtr.Zero)
            {
                return null;
            }

            ErrorCpp cpp = (ErrorCpp)Marshal.PtrToStructure(ptr, typeof(ErrorCpp));
            Error child = ConvertError(cpp.Child);

            String Message = Marshal.PtrToStringAnsi(cpp.Message.Description.ptr);
            Error e = new Error((ErrorCodes)cpp.Code, cpp.Module, Message, child);
            return e;
        }
    }
}

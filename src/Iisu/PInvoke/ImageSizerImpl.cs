using System;
using System.Runtime.InteropServices;
using Iisu.PInvoke.Interop;

namespace Iisu.PInvoke
{
	/// <summary>
	/// Holds the sizer kind and a native function pointer; Type can be set only inside this
	/// assembly.
	/// </summary>
	internal class ImageSizerImpl : IImageSizer
	{
		public ImageSizerImpl()
		{
		}

        public ImageSizerType Type { 
			get;
			internal set;
		}

        internal IntPtr func;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate uint SizeFunction();

        /// <summary>
        /// Asks the native sizer function for the size it gives.
        /// </summary>
        public uint GetSize()
        {
            return Marshal.GetDelegateForFunctionPointer<SizeFunction>(func)();
        }
	}
}

using System;
using Iisu.PInvoke.Interop;
using Iisu.Pins;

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
	}
}

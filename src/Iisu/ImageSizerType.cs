/*
 * Flags for image sizing modes; Internal is 0, so AND cannot detect it.
 */
using System;
using Iisu;

namespace Iisu
{
	[Flags]
	public enum ImageSizerType
	{
		Internal = 0x0,
		Indentity = 0x1,
		Half = 0x2,
		Quarter = 0x4
	}
}

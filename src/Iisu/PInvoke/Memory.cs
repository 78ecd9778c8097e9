/*
 * Builds, once in the static constructor, a small dynamic method whose body loads the destination,
 * source and byte count and runs the cpblk instruction, and wraps it in a delegate. MemCpy
 * forwards every call to that delegate. The result is a raw block copy between two unmanaged
 * addresses with no bounds checking.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;


namespace Iisu.PInvoke
{
	internal static class Memory
	{
		/// <summary>
		/// Delegate to a dynamically emitted method which copies bytes between buffers.
		/// </summary>
		/// <param name="destination">Destination object.</param>
		/// <param name="source">Source object.</param>
		/// <param name="nboctet">number of bytes to copy.</param>
		private delegate void MemCpyDlg(IntPtr destination, IntPtr source, int nboctet);

		static readonly MemCpyDlg _MemCpy;
		static Memory()
		{
			Type[] parameterTypes = new Type[] { typeof(IntPtr), typeof(IntPtr), typeof(int) };
			DynamicMethod dynamicMethod = new DynamicMethod("MemCpy", typeof(void), parameterTypes, typeof(Memory).Module);
			ILGenerator il = dynamicMethod.GetILGenerator();

			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Ldarg_1);
			il.Emit(OpCodes.Ldarg_2);
			// cpblk copies the given number of bytes from the source address to the destination
			// address. The ECMA CLI specification leaves overlapping blocks undefined, so the two
			// ranges must not overlap.
			il.Emit(OpCodes.Cpblk);
			il.Emit(OpCodes.Ret);

			_MemCpy = (MemCpyDlg)dynamicMethod.CreateDelegate(typeof(MemCpyDlg));
		}

		/// <summary>
		///	Copies bytes between buffers.
		/// </summary>
		/// <param name="destination">Destination object.</param>
		/// <param name="source">Source object.</param>
		/// <param name="nboctet">number of bytes to copy.</param>
		public static void MemCpy(IntPtr destination, IntPtr source, int nboctet)
		{
			_MemCpy(destination, source, nboctet);
		}
	}

};

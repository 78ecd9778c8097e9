/*
 * Converts between .NET strings and iisu native string objects for parameters marked with this
 * marshaller. Each outbound string is copied into a newly created native string, which the runtime
 * passes to CleanUpNativeData for destruction after the call.
 */
using System;
using System.Runtime.InteropServices;

namespace Iisu.PInvoke.Interop
{

	internal class SkStringMarshaller
		 : ICustomMarshaler
	{

		#region ICustomMarshaler Members
		private static SkStringMarshaller marshaler;

        /// <summary>
        /// The runtime obtains the marshaller here. One shared instance is created on first use,
        /// and the cookie is ignored.
        /// </summary>
        public static ICustomMarshaler GetInstance(string cookie)
        {
			if (marshaler == null)
			    marshaler = new SkStringMarshaller();
            return marshaler;
        }

		public void CleanUpManagedData(object ManagedObj)
        {
        }

        public void CleanUpNativeData(IntPtr pNativeData)
        {
            SkStringFunctions.iisu_destroyString(pNativeData);
        }

        public int GetNativeDataSize()
        {
            // -1 is the ICustomMarshaler value for data that is not a fixed-size value type.
            return -1;
        }

		public IntPtr MarshalManagedToNative(Object ManagedObj)
		{
			// Convert.ToString returns an empty string for null, so a null argument becomes an
			// empty native string of length 0.
			string str = Convert.ToString(ManagedObj);
			IntPtr pNativeData = SkStringFunctions.iisu_createString();
			SkStringFunctions.SkString_copyFrom(pNativeData, str, str.Length);
			return pNativeData;
		}

		public Object MarshalNativeToManaged(IntPtr pNativeData)
		{
			string value = SkStringFunctions.SkString_ptr(pNativeData);
            return value;
        }
		#endregion

	}
}

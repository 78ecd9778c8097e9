/*
 * Wraps one native licence specification of the application library. The constructor asks the
 * native library for a new specification and stores its handle only when that call succeeds;
 * otherwise it throws with the library's last error description. The delete function passed to the
 * base is what releases the handle. Callers fill the specification from trusted storage first,
 * then count its products and fetch them by index; each product is wrapped together with the same
 * application library, so error descriptions come from the same place.
 */
using System;
using System.Runtime.InteropServices;

namespace FlexNet
{
    /// <summary>
    /// The licence specification of the application library: the product licence specifications
    /// read from trusted storage. Disposing it deletes the native specification, so the products
    /// taken from it must not be used afterwards.
    /// </summary>
    internal class LicenseSpecification : FlexObject
    {
        [DllImport("lmgract.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern UInt32 flxActCommonLicSpcCreate(IntPtr appHandle, out IntPtr licSpecHandle);
        [DllImport("lmgract.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern void flxActCommonLicSpcDelete(IntPtr licSpecHandle);
        [DllImport("lmgract.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern UInt32 flxActCommonLicSpcPopulateAllFromTS(IntPtr licSpecHandle);
        [DllImport("lmgract.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern UInt32 flxActCommonLicSpcGetNumberProducts(IntPtr licSpecHandle);
        [DllImport("lmgract.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern IntPtr flxActCommonLicSpcGet(IntPtr licSpecHandle, UInt32 index);

        public LicenseSpecification(CommonLibrary appLibrary)
            : base(appLibrary, flxActCommonLicSpcDelete)
        {
            IntPtr handle;
            // A FlexFalse result means creation failed, so Handle is left unset and the object is
            // never returned to the caller.
            if (flxActCommonLicSpcCreate(appLibrary.Handle, out handle) == CommonLibrary.FlexFalse)
                throw new CreateLicenseSpecException(appLibrary.GetLastErrorDescription());
            Handle = handle;
        }

        /// <summary>
        /// Reads every product licence specification held in trusted storage.
        /// </summary>
        public void PopulateAllFromTrustedStorage()
        {
            // Must run before GetNumberProducts or GetProduct, since those only see what this call
            // loaded.
            if (flxActCommonLicSpcPopulateAllFromTS(Handle) == CommonLibrary.FlexFalse)
                throw new LicenseSpecPopulateAllFromTSException(AppLibrary.GetLastErrorDescription());
        }

        public int GetNumberProducts()
        {
            return (int)flxActCommonLicSpcGetNumberProducts(Handle);
        }

        public ProductLicenseSpecification GetProduct(int index)
        {
            // The index is converted to the unsigned type the native call takes, with no range
            // check here; the native side decides what is out of range.
            IntPtr product = flxActCommonLicSpcGet(Handle, (UInt32)index);
            // A null pointer is the native signal of failure, and the reason is read from the
            // application library's last error.
            if (product == IntPtr.Zero)
                throw new LicenseSpecGetException(AppLibrary.GetLastErrorDescription());
            // The product keeps only a pointer into this specification, so it must not be used
            // after this object is disposed.
            return new ProductLicenseSpecification(AppLibrary, product);
        }
    }
}

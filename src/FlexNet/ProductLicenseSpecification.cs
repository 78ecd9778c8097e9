using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Globalization;

namespace FlexNet
{
    /// <summary>
    /// This is a read-only view over a native product license specification. It passes no cleanup
    /// delegate, so disposing it never frees the handle; the handle must stay valid while this
    /// object is in use.
    /// </summary>
    internal class ProductLicenseSpecification : FlexObject
    {
        [DllImport("lmgract.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern IntPtr flxActCommonProdLicSpcFeatureLineGet(IntPtr prodLicenseSpecHandle);
        [DllImport("lmgract.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern IntPtr flxActCommonProdLicSpcFulfillmentIdGet(IntPtr prodLicenseSpecHandle);
        [DllImport("lmgract.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern UInt32 flxActCommonProdLicSpcTrustFlagsGet(IntPtr prodLicenseSpecHandle);
        [DllImport("lmgract.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern UInt32 flxActCommonProdLicSpcFulfillmentTypeGet(IntPtr prodLicenseSpecHandle);
        [DllImport("lmgract.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern IntPtr flxActCommonProdLicSpcProductIdGet(IntPtr prodLicenseSpecHandle);
        [DllImport("lmgract.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern IntPtr flxActCommonProdLicSpcEntitlementIdGet(IntPtr prodLicenseSpecHandle);
        [DllImport("lmgract.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern IntPtr flxActCommonProdLicSpcSuiteIdGet(IntPtr prodLicenseSpecHandle);
        [DllImport("lmgract.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern IntPtr flxActCommonProdLicSpcExpDateGet(IntPtr prodLicenseSpecHandle);
        [DllImport("lmgract.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern UInt32 flxActCommonProdLicSpcIsDisabled(IntPtr prodLicenseSpecHandle);

        /// <summary>
        /// Primary constructor
        /// </summary>
        public ProductLicenseSpecification(CommonLibrary appLibrary, IntPtr handle)
            : base(appLibrary, null)
        {
            Handle = handle;
        }

        

        /// <summary>
        /// Gets the fulfillment Id for this product license specification.
        /// </summary>
        /// <returns>
        /// The fulfillment Id returns as a string.
        /// </returns>
        public string GetFulfillmentId()
        {
            // The returned pointer is copied into a managed string; a null pointer gives null.
            IntPtr tmp = flxActCommonProdLicSpcFulfillmentIdGet(Handle);
            return Marshal.PtrToStringAnsi(tmp);
        }

        /// <summary>
        /// Gets the feature lines for this product license specification.
        /// </summary>
        /// <returns>
        /// The feature lines return as a string.
        /// </returns>
        public string GetFeatureLines()
        {
            IntPtr tmp = flxActCommonProdLicSpcFeatureLineGet(Handle);
            return Marshal.PtrToStringAnsi((IntPtr)tmp);
        }

        /// <summary>
        /// Gets the trust flags that define trust in the key.
        /// </summary>
        /// <remarks>
        /// A key that is untrusted in some way will not be usable by the 
        /// activation API.  Typically, trust is broken because our trust indicators have full 
        /// trust and restore trust mask of 0.
        /// </remarks>
        /// <returns>
        /// The trust flags will return as an enumerated data type of <b>FlexNet.TrustFlags</b>
        /// </returns>
        public TrustFlags GetTrustFlags()
        {
            // The raw value is cast as is, so bits not named in TrustFlags are kept.
            return (TrustFlags)flxActCommonProdLicSpcTrustFlagsGet(Handle);
        }

        /// <summary>
        /// Gets the fulfillment type for this product license specification.
        /// </summary>
        /// <returns>
        /// Returns a <b>FlexNet.FulfillmentTypes</b> indicating the type of license.
        /// </returns>
        public FulfillmentTypes GetFulfillmentType()
        {
            // The value may fall outside the named members; ToString maps such values to unknown.
            return (FulfillmentTypes)flxActCommonProdLicSpcFulfillmentTypeGet(Handle);
        }

        /// <summary>
        /// Gets the product Id for this product license specification.
        /// </summary>
        /// <remarks>
        /// A product id may be returned or null depending on whether this 
        /// license is for a product or suite.  In the event that the license type returned from <see cref="GetFulfillmentType"/> 
        /// is <b>FlexNet.FulfillmentTypes.suite</b> this value will return null.
        /// </remarks>
        /// <returns>
        /// The product id returns as a string.
        /// </returns>
        public string GetProductId()
        {
            IntPtr productIdHandle =  flxActCommonProdLicSpcProductIdGet(Handle);
            string productId = Marshal.PtrToStringAnsi(productIdHandle);
            // Empty ids are turned into null, so a suite license and a missing id both give null.
            if(string.IsNullOrEmpty(productId))
                return null;

            return productId;
        }

        /// <summary>
        /// Gets the entitlement Id for this product license specification.
        /// </summary>
        /// <returns>
        /// The entitlement Id returns as a string.
        /// </returns>
        public string GetEntitlementId()
        {
            IntPtr tmp = flxActCommonProdLicSpcEntitlementIdGet(Handle);
            return Marshal.PtrToStringAnsi((IntPtr)tmp);
        }

        /// <summary>
        /// Gets the suite Id for this product license specification.
        /// </summary>
        /// <remarks>
        /// A suite id may be returned, or null if this is a product license.
        /// The suite Id is only valid if the fulfillment type as provided
        /// by <see cref="GetFulfillmentType"/> returns <b>FlexNet.FulfillmentTypes.suite</b>
        /// </remarks>
        /// <returns>
        /// The suite Id returns as a string.
        /// </returns>
        public string GetSuiteId()
        {
            IntPtr tmp = flxActCommonProdLicSpcSuiteIdGet(Handle);
            // Unlike GetProductId, an empty suite id comes back as an empty string, not null.
            return Marshal.PtrToStringAnsi(tmp);
        }

        /// <summary>
        /// Gets the expiration date for this product license specification.
        /// </summary>
        /// <remarks>
        /// If this key is permanent, then the expiration date will return null and you will need to use
        /// the <see cref="IsPermanent"/> to determine whether a key in fact has no expiration.
        /// </remarks>
        /// <returns>
        /// The key expiration date will return as a date time or null.
        /// </returns>
        public DateTime? GetExpirationDate()
        {
            IntPtr tmp = flxActCommonProdLicSpcExpDateGet(Handle);
            string dateString = Marshal.PtrToStringAnsi(tmp);

            // A null or empty string from the native side yields null.
            if(string.IsNullOrEmpty(dateString))
                return null;

            // This is an exact, case-sensitive match. A permanent key yields DateTime.MaxValue
            // here, not null.
            if (dateString.Equals("permanent"))
                return DateTime.MaxValue;

            // The date is parsed with en-US month names and order, so the result does not depend
            // on the machine culture. A string that does not parse throws FormatException.
            DateTimeFormatInfo fmt = new CultureInfo("en-US", false).DateTimeFormat;
            
            return DateTime.Parse(dateString, fmt);
        }

        /// <summary>
        /// Determine if this license key is a permanent key.
        /// </summary>
        public bool IsPermanent()
        {
            IntPtr tmp = flxActCommonProdLicSpcExpDateGet(Handle);
            string dateString = Marshal.PtrToStringAnsi(tmp);
            // This reads the expiration string again and is true only for exactly "permanent".
            return (!string.IsNullOrEmpty(dateString) && dateString.Equals("permanent"));
        }

        /// <summary>
        /// Determines if this key has been disabled due to key revocation or other
        /// reason.
        /// </summary>
        /// <returns>
        /// Returns true if this key is disabled.
        /// </returns>
        public bool IsDisabled()
        {
            // Only exactly FlexTrue (1) counts as disabled.
            return flxActCommonProdLicSpcIsDisabled(Handle) == CommonLibrary.FlexTrue;

        }

        public override string ToString()
        {
            StringBuilder b = new StringBuilder();

            b.AppendLine("----------------------------------------------------------------------------------------------------------------------------------------");

            TrustFlags trustFlags = GetTrustFlags();
            b.Append("Trust Flags: ");
            // This is exact equality, so any missing or extra bit leads to the broken branch.
            if(trustFlags == TrustFlags.fullyTrusted)
            {
                b.AppendLine("FULLY TRUSTED");
            }
            else
            {
                bool firstItem = true;
                // Missing trust bits are appended straight after the marker, for example
                // "**BROKEN**HOST, TIME" when host and time trust are absent. If only other bits
                // differ, the marker stands alone.
                b.Append("**BROKEN**");

                // Each check tests whether a bit is absent, and firstItem decides whether a comma
                // goes in front.
                if ((trustFlags & TrustFlags.trustRestore) != TrustFlags.trustRestore)
                {
                    b.Append("RESTORE");
                    firstItem = false;
                }
                if ((trustFlags & TrustFlags.trustHost) != TrustFlags.trustHost)
                {
                    if (!firstItem) b.Append(", ");
                    b.Append("HOST");
                    firstItem = false;
                }
                if ((trustFlags & TrustFlags.trustTime) != TrustFlags.trustTime)
                {
                    if (!firstItem) b.Append(", ");
                    b.Append("TIME");
                    firstItem = false;
                }
                b.AppendLine();
            }

            FulfillmentTypes fulfillmentType = GetFulfillmentType();
            // Compared as unsigned, any value above suite is shown as unknown, so the description
            // lookup gets a named member.
            if ((uint)fulfillmentType > (uint)FulfillmentTypes.suite)
                fulfillmentType = FulfillmentTypes.unknown;

            b.AppendLine("Fulfillment Type: " + CommonLibrary.GetDescriptionForEnum(fulfillmentType).ToUpper());
            b.AppendLine("Status: " + (IsDisabled() ? "**DISABLED**" : "ENABLED"));
            // Each getter is called again for the value, so every one of these lines makes two
            // native calls.
            b.AppendLine("Fulfillment ID: " + (!string.IsNullOrEmpty(GetFulfillmentId()) ? GetFulfillmentId() : "NONE"));
            b.AppendLine("Entitlement ID: " + (!string.IsNullOrEmpty(GetEntitlementId()) ? GetEntitlementId() : "NONE"));
            b.AppendLine("Product ID: " + (!string.IsNullOrEmpty(GetProductId()) ? GetProductId() : "NONE"));
            b.AppendLine("Suite ID: " + (!String.IsNullOrEmpty(GetSuiteId()) ? GetSuiteId() : "NONE"));
            b.Append("Expiration date: ");
            // Permanent is checked first, since GetExpirationDate would otherwise return
            // DateTime.MaxValue and its year 9999 would be printed. The dd-MMM-yyyy month name
            // follows the current culture.
            if (IsPermanent())
                b.AppendLine("PERMANENT");
            else
                b.AppendLine(GetExpirationDate() != null ? GetExpirationDate().Value.ToString("dd-MMM-yyyy") : "NONE");

            b.AppendLine("Feature line(s):");
            string featureLines = GetFeatureLines();
            b.AppendLine(!string.IsNullOrEmpty(featureLines) ? featureLines : "NONE");

            b.AppendLine("----------------------------------------------------------------------------------------------------------------------------------------");

            return b.ToString();
        }

    }
}

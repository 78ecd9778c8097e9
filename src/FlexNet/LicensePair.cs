/*
 * Licence exceptions with fixed default messages, and an internal wrapper that reads one product
 * licence specification from the native activation library through a handle supplied by the
 * caller. Each getter makes a fresh native call on the stored handle and converts any returned
 * text with Marshal.PtrToStringAnsi. Nothing is cached, so each result reflects the native state
 * at the time of the call. ToString combines the getters into a multi-line report and shows NONE
 * wherever a value is empty.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace FlexNet
{
    #region Class: LicenseNotFoundException

    /// <summary>
    /// Exception which is thrown if no license for a certain feature was found
    /// </summary>
    public class LicenseNotFoundException : FlexeraException
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public LicenseNotFoundException()
            : base("License not found. Activate your license with the license manager. Please contact GarteMex for more information (www.gartemex.com).")
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">The exception message</param>
        public LicenseNotFoundException(string message)
            : base(message)
        {
        }
    }

    #endregion

    #region Class: InvalidFeatureException

    /// <summary>
    /// Exception which indicates that an attempt was made to use an invalid license for a certain feature
    /// </summary>
    public class InvalidFeatureException : FlexeraException
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public InvalidFeatureException()
            : base("The license is not valid for this feature (please contact the GarteMex Support Team)")
        {
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="featureName"></param>
        public InvalidFeatureException(string featureName)
            : base("Invalid license key for " + featureName + " (please contact the GarteMex Support Team)")
        {
        }
    }

    #endregion

    #region Class: InvalidFeatureVersionException

    /// <summary>
    /// Exception which indicates that an attempt was made to use a license for the wrong version of a certain feature
    /// </summary>
    public class InvalidFeatureVersionException : FlexeraException
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public InvalidFeatureVersionException()
            : base("The license is not valid anymore with current software version number (please contact the GarteMex Support Team)")
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">The exception message</param>
        public InvalidFeatureVersionException(string message)
            : base(message)
        {
        }
    }

    #endregion

    /// <summary>
    /// The handle must stay valid for as long as any getter may be called, since each getter passes
    /// it straight to native code.
    /// </summary>
    internal class ProductLicenseSpecification : FlexObject
    {
        #region DLLImports

        /// <summary>
        /// Every import uses the ANSI character set and stdcall; the returned string pointers are
        /// read here and never freed on the managed side.
        /// </summary>
        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr flxActCommonProdLicSpcFeatureLineGet(IntPtr prodLicenseSpecHandle);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr flxActCommonProdLicSpcFulfillmentIdGet(IntPtr prodLicenseSpecHandle);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern uint flxActCommonProdLicSpcTrustFlagsGet(IntPtr prodLicenseSpecHandle);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern uint flxActCommonProdLicSpcFulfillmentTypeGet(IntPtr prodLicenseSpecHandle);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr flxActCommonProdLicSpcProductIdGet(IntPtr prodLicenseSpecHandle);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr flxActCommonProdLicSpcEntitlementIdGet(IntPtr prodLicenseSpecHandle);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr flxActCommonProdLicSpcSuiteIdGet(IntPtr prodLicenseSpecHandle);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr flxActCommonProdLicSpcExpDateGet(IntPtr prodLicenseSpecHandle);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern uint flxActCommonProdLicSpcIsDisabled(IntPtr prodLicenseSpecHandle);

        #endregion

        /// <summary>
        /// The base receives null as its second argument; the handle is assigned afterwards and
        /// each getter uses it unchanged.
        /// </summary>
        public ProductLicenseSpecification(CommonLibrary appLibrary, IntPtr handle)
            : base(appLibrary, null)
        {
            Handle = handle;
        }

        public string GetFulfillmentId()
        {
            IntPtr fulIdPtr = flxActCommonProdLicSpcFulfillmentIdGet(Handle);
            // A zero pointer becomes null and an empty native string becomes an empty string;
            // ToString treats both as missing.
            return Marshal.PtrToStringAnsi(fulIdPtr);
        }

        public string GetFeatureLines()
        {
            IntPtr featureLinesPtr = flxActCommonProdLicSpcFeatureLineGet(Handle);
            return Marshal.PtrToStringAnsi(featureLinesPtr);
        }

        /// <summary>
        /// The native bit mask is cast straight to TrustFlags, so bits with no named member are
        /// kept in the result.
        /// </summary>
        public TrustFlags GetTrustFlags()
        {
            return (TrustFlags)flxActCommonProdLicSpcTrustFlagsGet(Handle);
        }

        public FulfillmentTypes GetFulfillmentType()
        {
            return (FulfillmentTypes)flxActCommonProdLicSpcFulfillmentTypeGet(Handle);
        }

        public string GetProductId()
        {
            var productIdPtr = flxActCommonProdLicSpcProductIdGet(Handle);
            string productId = Marshal.PtrToStringAnsi(productIdPtr);
            // Unlike the other string getters, this one turns an empty product id into null, so
            // callers need only a null check.
            return string.IsNullOrEmpty(productId)? null : productId;
        }
        public string GetEntitlementId()
        {
            IntPtr entIdPtr = flxActCommonProdLicSpcEntitlementIdGet(Handle);
            return Marshal.PtrToStringAnsi(entIdPtr);
        }
        public string GetSuiteId()
        {
            IntPtr suiteIdPtr = flxActCommonProdLicSpcSuiteIdGet(Handle);
            return Marshal.PtrToStringAnsi(suiteIdPtr);
        }
        public DateTime? GetExpirationDate()
        {
            IntPtr expDatePtr = flxActCommonProdLicSpcExpDateGet(Handle);
            string expDateStr = Marshal.PtrToStringAnsi(expDatePtr);

            // An empty expiry or the literal lowercase text permanent carries no date, so both
            // yield null.
            if (string.IsNullOrEmpty(expDateStr) || expDateStr == "permanent")
                return null;

            // Parsing follows en-US date rules whatever the thread culture; text that is not a
            // valid date makes DateTime.Parse throw FormatException.
            DateTimeFormatInfo dateformat = new CultureInfo("en-US", false).DateTimeFormat;
            return DateTime.Parse(expDateStr, dateformat);
        }

        public bool IsPermanent()
        {
            IntPtr expDatePtr = flxActCommonProdLicSpcExpDateGet(Handle);
            string expDateStr = Marshal.PtrToStringAnsi(expDatePtr);

            // Reads the expiry again through its own native call; the result is true only for the
            // exact lowercase text permanent.
            return (!string.IsNullOrEmpty(expDateStr) && expDateStr == "permanent");
        }

        public bool IsDisabled()
        {
            // Only the exact value 1 counts as disabled; 0 and any other value give false.
            return (flxActCommonProdLicSpcIsDisabled(Handle) == 1u);
        }

        public override string ToString()
        {
            StringBuilder result = new StringBuilder();

            result.AppendLine("----------------------------------------------------------------------------------------------------------------------------------------");

            // decode the trust flags
            TrustFlags flags = GetTrustFlags();
            result.Append("Trust Flags: ");
            // Full trust is reported only when the mask equals that value exactly; any other mask,
            // even one with extra bits set, goes to the broken branch.
            if (flags == TrustFlags.fullyTrusted)
            {
                result.AppendLine("FULLY TRUSTED");
            }
            else
            {
                // firstFlag decides whether a comma goes before the next name, so the list reads
                // HOST, TIME with no leading comma.
                bool firstFlag = true;
                // Absent trust bits are named right after the marker with no separator before the
                // first one: a mask lacking restore and time prints **BROKEN**RESTORE, TIME.
                result.Append("**BROKEN**");
                if ((flags & TrustFlags.trustRestore) != TrustFlags.trustRestore)
                {
                    result.Append("RESTORE");
                    firstFlag = false;
                }
                if ((flags & TrustFlags.trustHost) != TrustFlags.trustHost)
                {
                    if (!firstFlag)
                        result.Append(", ");
                    result.Append("HOST");
                    firstFlag = false;
                }
                if ((flags & TrustFlags.trustTime) != TrustFlags.trustTime)
                {
                    if (!firstFlag)
                        result.Append(", ");
                    result.Append("TIME");
                    firstFlag = false;
                }
                result.AppendLine();
            }

            // decode the fulfillment type
            FulfillmentTypes fullType = GetFulfillmentType();
            // Any native fulfilment type above 7 is shown as unknown, and the description is then
            // looked up and upper-cased.
            if ((uint)fullType > 7u)
                fullType = FulfillmentTypes.unknown;

            result.AppendLine("Fulfillment Type: " + CommonLibrary.GetDescriptionForEnum(fullType).ToUpper());

            result.AppendLine("Status: " + (IsDisabled() ? "**DISABLED**" : "ENABLED"));

            // Each id is fetched twice, once for the emptiness test and once for output, so each
            // line makes two native calls; a null or empty id prints NONE.
            result.AppendLine("Fulfillment ID: " + (!string.IsNullOrEmpty(GetFulfillmentId()) ? GetFulfillmentId() : "NONE"));
            result.AppendLine("Entitlement ID: " + (!string.IsNullOrEmpty(GetEntitlementId()) ? GetEntitlementId() : "NONE"));
            result.AppendLine("Product ID: " + (!string.IsNullOrEmpty(GetProductId()) ? GetProductId() : "NONE"));
            result.AppendLine("Suite ID: " + (!string.IsNullOrEmpty(GetSuiteId()) ? GetSuiteId() : "NONE"));

            result.Append("Expiration date: ");
            // PERMANENT takes precedence over any date; otherwise a parsed date prints as day,
            // abbreviated month and four-digit year, with month names from the current culture,
            // and an empty expiry prints NONE.
            if (IsPermanent())
                result.AppendLine("PERMANENT");
            else
                result.AppendLine(GetExpirationDate() != null ? GetExpirationDate().Value.ToString("dd-MMM-yyyy") : "NONE");

            result.AppendLine("Feature line(s):");
            string featureLines = GetFeatureLines();
            // Feature lines come back as one native string that may span several lines, and it is
            // appended unchanged.
            result.AppendLine(!string.IsNullOrEmpty(featureLines) ? featureLines : "NONE");

            result.AppendLine("----------------------------------------------------------------------------------------------------------------------------------------");

            return result.ToString();
        }

    }

    /// <summary>
    /// Represents an exception raised for an invalid product license specification.
    /// </summary>
    public class InvalidProductLicenseSpecification : FlexeraException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidProductLicenseSpecification"/> class.
        /// </summary>
        public InvalidProductLicenseSpecification() { }
        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidProductLicenseSpecification"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public InvalidProductLicenseSpecification(string message) : base(message) { }
    }
}

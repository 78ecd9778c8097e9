/*
 * Reads license records from trusted storage through the licensing library and keeps only those
 * whose product ID names iisu with an acceptable version. From those records it answers expiration
 * questions and performs feature checkouts. A lazily created singleton owns the shared application
 * library and a checkout job; its constructor installs the activation service, creates the
 * library, loads the records, then creates the job and sets its attribute. Every query reloads the
 * records, so each answer reflects storage at call time. Feature dates come from matching
 * INCREMENT lines in each record's feature text, with "permanent" mapped to DateTime.MaxValue.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Globalization;
using FlexNet.Security.Licensing;
using FlexNet.Security;

namespace FlexNet
{
    public class LicenseUtility
    {
        static LicenseUtility()
        {
        }

        /// <summary>
        /// Assigned only after the constructor returns, so if construction throws (no products, bad
        /// trust flags) the field stays null and the next Instance access tries again.
        /// </summary>
        private static LicenseUtility _instance;
        public static LicenseUtility Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new LicenseUtility();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Set only once Feature.CreateJob has returned, so Dispose frees the job only when job
        /// creation was reached.
        /// </summary>
        private bool isJobValid;

        private LicenseUtility()
        {
            ActivationServiceInstaller.Install();

            // The library is static, so it and the feature handle are created once even though the
            // records are reloaded on every query.
            if (_appLibrary == null)
            {
                _appLibrary = CommonLibrary.CreateApplicationLibrary();
                Feature.InitializeHandle();
            }

            // The result is discarded; the call serves as an early check that throws when storage
            // holds no products or an iisu record fails its trust flags.
            GetProductLicenseSpecifications();
            Feature.CreateJob();
            isJobValid = true;
            Feature.SetAttribute();
        }

        ~LicenseUtility()
        {
        }

        /// <summary>
        /// The product ID is a semicolon-separated list of KEY=VALUE segments; for " NAME = iisu
        /// Pro;VERSION=7" this yields name "iisu Pro" and version "7". Keys are case-sensitive,
        /// segments that don't match are ignored, a repeated key keeps its last value, and a
        /// missing key leaves "".
        /// </summary>
        private void ExtractProductIdInfo(ProductLicenseSpecification prod, out string name, out string version)
        {
            string productId = prod.GetProductId();
            string[] lines = productId.Split(';');
            name = "";
            version = "";

            foreach(string line in lines)
            {
                Regex r = new Regex(@"^\s*(\w+)\s*=\s*(.+)");
                MatchCollection mc = r.Matches(line);
                foreach(Match m in mc)
                {
                    string var = m.Groups[1].Value;
                    string val = m.Groups[2].Value;
                    if (var == "NAME")
                    {
                        name = val;
                    }
                    else if (var == "VERSION")
                    {
                        version = val;
                    }
                }
            }
        }

        /// <summary>
        /// Accepts a version only if it has exactly as many characters as the required version
        /// string, contains only digits and is not smaller. Because both strings are equal-length
        /// digit strings, comparing them as text matches numeric order; a nine-digit version is
        /// rejected whatever its value.
        /// </summary>
        private bool CheckLicenseVersion(string version)
        {
            if (version != null && "1206260360".Length != version.Length)
            {
                return false; // different number of chars in version, treat it as incompatible
            }
            foreach (char c in version)
            {
                if (c < '0' || c > '9')
                {
                    return false; // found a non-digit char in the version, treat it as incompatible
                }
            }
            return string.Compare("1206260360", version) <= 0; // otherwise check if version >= needed version
        }

        /// <summary>
        /// Returns only records whose product name contains "iisu" (case-sensitive) and whose
        /// version passes CheckLicenseVersion. The list can be empty even when storage holds other
        /// products.
        /// </summary>
        private List<ProductLicenseSpecification> GetProductLicenseSpecifications()
        {
            LicenseSpecification m_licenseSpec = new LicenseSpecification(_appLibrary);

            m_licenseSpec.PopulateAllFromTrustedStorage();
            // An empty store is reported here, before filtering; an empty filtered list is left to
            // callers.
            if (m_licenseSpec.GetNumberProducts() == 0)
            {
                throw new LicenseNotFoundException();
            }

            List<ProductLicenseSpecification> iisuLicSpecs = new List<ProductLicenseSpecification>();
            for (int prodIndex = 0; prodIndex < m_licenseSpec.GetNumberProducts(); prodIndex++)
            {
                ProductLicenseSpecification pls = m_licenseSpec.GetProduct(prodIndex);

                string name, version;
                ExtractProductIdInfo(pls, out name, out version);

                if (name.Contains("iisu"))
                {
                    TrustFlags trustFlags = pls.GetTrustFlags();
                    // Unless fully trusted, the host, restore and time flags must each be set,
                    // checked in that order, and the first one missing throws. Non-iisu products
                    // are never trust-checked.
                    if (trustFlags != TrustFlags.fullyTrusted)
                    {
                        if ((trustFlags & TrustFlags.trustHost) != TrustFlags.trustHost)
                        {
                            throw new InvalidProductLicenseSpecification("Host trust flag is invalid. Your license may not be valid for your machine.");
                        }
                        if ((trustFlags & TrustFlags.trustRestore) != TrustFlags.trustRestore)
                        {
                            throw new InvalidProductLicenseSpecification("Restore trust flag is invalid. Trusted storage may have been altered.");
                        }
                        if ((trustFlags & TrustFlags.trustTime) != TrustFlags.trustTime)
                        {
                            throw new InvalidProductLicenseSpecification("Time trust flag is invalid. Check that your system time has not been altered.");
                        }
                    }

                    // Records with a missing or unacceptable version are skipped silently rather
                    // than rejected.
                    if (!string.IsNullOrEmpty(version) && CheckLicenseVersion(version))
                    {
                        iisuLicSpecs.Add(pls);
                    }
                }
            }

            return iisuLicSpecs;
        }

        public void Dispose()
        {
            // The flag makes repeated Dispose calls no-ops, so the job is freed at most once.
            if (!_isDisposed)
            {
                _isDisposed = true;
                if (isJobValid)
                {
                    Feature.FreeJob();
                }

                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Whole days from now to the latest license expiration; TimeSpan.Days truncates, so 36
        /// hours left gives 1 and a past date gives a negative count. A date equal to
        /// DateTime.MaxValue means no expiry and is reported as null.
        /// </summary>
        public int? LicenseExpireDays
        {
            get
            {
                DateTime? license = GetLicenseExpirationDate();
                if (license == null || license == DateTime.MaxValue)
                    return null;
                return (license.Value - DateTime.Now).Days;
            }
        }

        /// <summary>
        /// Checks the licenses and returns one pair in the dictionnary per license
        /// the pair contains the license expiration date in which the expiration date is
        /// the latest one among the product's licenses
        /// </summary>
        /// <returns>a map of pair (License:ExpirationDate)</returns>
        public Dictionary<string, DateTime?> GetLicensesExpirations()
        {
            // Records with the same version and name share one key and keep the later date; a
            // stored null date is replaced by whatever a later duplicate carries.
            Dictionary<string, DateTime?> licenses = new Dictionary<string, DateTime?>();

            List<ProductLicenseSpecification> productLics = GetProductLicenseSpecifications();

            foreach (ProductLicenseSpecification prod in productLics)
            {
                string name, version;
                ExtractProductIdInfo(prod, out name, out version);

                string license = "iisu Version " + version + " - " + name;
                DateTime? expDate = prod.GetExpirationDate();

                DateTime? curExpDate;
                if (licenses.TryGetValue(license, out curExpDate))
                {
                    if (curExpDate == null || curExpDate < expDate)
                    {
                        licenses[license] = expDate;
                    }
                }
                else
                {
                    licenses.Add(license, expDate);
                }
            }

            // Loops over a copy of the keys so values can be rewritten while iterating; MaxValue
            // dates are turned into null to mean no expiry.
            foreach (string license in new List<string>(licenses.Keys))
            {
                if (licenses[license] == DateTime.MaxValue)
                {
                    licenses[license] = null;
                }
            }

            return licenses;
        }

        /// <summary>
        /// Takes the latest non-null expiration across the filtered records. Starting from
        /// DateTime.MinValue lets any real date win, and if it is still MinValue at the end no
        /// record carried a date, which throws InvalidFeatureVersionException.
        /// </summary>
        public DateTime? GetLicenseExpirationDate()
        {
            bool somethingInvalid;
            int noRetries = 10;
            DateTime? expDate;
            do
            {
                somethingInvalid = false;
                expDate = DateTime.MinValue;

                List<ProductLicenseSpecification> productLics = GetProductLicenseSpecifications();
                // Storage does hold products here, since the load already throws on an empty
                // store, but none is an iisu record with an acceptable version.
                if (productLics.Count == 0)
                {
                    throw new LicenseNotFoundException();
                }

                foreach (ProductLicenseSpecification lic in productLics)
                {
                    // A null record abandons this pass and reloads everything, for up to 10 passes
                    // before InternalException is thrown.
                    if (lic == null)
                    {
                        somethingInvalid = true;
                        noRetries--;
                        break;
                    }

                    DateTime? newExpDate = lic.GetExpirationDate();
                    if (newExpDate != null)
                    {
                        if (expDate < newExpDate)
                        {
                            expDate = newExpDate;
                        }
                    }
                }
            } while (somethingInvalid && noRetries > 0);

            if (somethingInvalid)
            {
                throw new InternalException("Could not retrieve License Expiration date!");
            }

            if (expDate == DateTime.MinValue)
            {
                throw new InvalidFeatureVersionException();
            }

            return expDate;
        }

        /// <summary>
        /// Returns normally only when the latest license expiration is not earlier than now;
        /// otherwise it throws LicenseExpiredException.
        /// </summary>
        public void HasValidLicense()
        {
            DateTime? d = LicenseUtility.Instance.GetLicenseExpirationDate();
            if (d == null || d < DateTime.Now)
                throw new LicenseExpiredException(d.Value);
        }


       /// <summary>
       /// Uses the version-strict lookup, so null means no matching INCREMENT line and is treated
       /// as an error. The added 1 counts the current partial day: a feature expiring 36 hours from
       /// now gives 1 + 1 = 2, and a permanent feature gives null.
       /// </summary>
       public long? GetFeatureExpireDays(string feature)
	   {
            DateTime? e = GetFeatureExpirationDate(feature, true);
            if (e == null)
                throw new InternalException("Could not retrieve the number of days before expiration.");

            long? v;
            if (e == DateTime.MaxValue)
                return null;
            else
                v = (e.Value - DateTime.Now).Days + 1;

            return v;
        }

        /// <summary>
        /// Checks out one unit of the feature at the same required version string used by
        /// CheckLicenseVersion.
        /// </summary>
        public void Check(string featureName)
        {
            string version = "1206260360";
            int quantity = 1;
            Check(featureName, version, quantity);
        }

        /// <summary>
        /// Tries a checkout up to six times, with failureAttempt running from 0 to 5. On success it
        /// checks expiry and checks the feature back in at once, so a passing call holds nothing.
        /// </summary>
        private void Check(string featureName, string version, int quantity)
        {
            int failureAttempt = 0;
            while (failureAttempt <= 5)
            {
                Feature.ReturnValues ret = Feature.CheckOut(featureName, version, quantity);
                switch (ret)
                {
                    case Feature.ReturnValues.success:
                        DateTime? expirationDate = GetFeatureExpirationDate(featureName);
                        if (expirationDate != null)
                        {
                            DateTime? e = expirationDate;
                            if (e < DateTime.Now)
                                throw new LicenseExpiredException(expirationDate.Value);
                        }
                        Feature.CheckIn(featureName);
                        return;
                    case Feature.ReturnValues.jobhandleNull:
                        throw new JobHandleException(Feature.GetErrorString());
                    case Feature.ReturnValues.failed:
                    {
                        //because of the caching policy in .net assemblies,
                        //we have to redo a full new non-strict verification in order to give the right error code:
                        //InvalidFeature, InvalidFeatureVersion or LicenseExpired
                        DateTime? featureExpirationDate;
                        // A non-strict lookup finding nothing means the feature is absent from
                        // every record at any version.
                        featureExpirationDate = GetFeatureExpirationDate(featureName, false);
                        if(featureExpirationDate == null)
                        {
                            throw new InvalidFeatureException(featureName);
                        }
                        // Present at some version but null under the strict lookup means only
                        // unacceptable versions are licensed.
                        featureExpirationDate = GetFeatureExpirationDate(featureName, true);
                        if(featureExpirationDate == null)
                        {
                            throw new InvalidFeatureVersionException(featureName);
                        }
                        if(featureExpirationDate < DateTime.Now)
                        {
                            throw new LicenseExpiredException(featureExpirationDate.Value);
                        }
                        // Failure with a found, unexpired feature gives no specific cause, so the
                        // checkout is retried.
                        ++failureAttempt;
                        break;
                    }
                    default:
                        throw new InternalException(Feature.GetErrorString());
                }
            }
            throw new InternalException("An error occurred when checking the feature !" + FlexNet.Feature.GetErrorString()
                + " Please contact our support team at support@depthworks.example");
        }

        /// <summary>
        /// Scans each record's feature text for lines shaped "INCREMENT &lt;feature&gt; IISU
        /// &lt;version&gt; &lt;date&gt;" and returns the latest date found, or null if none
        /// matched. With versionStrict false the version is ignored; with true it must pass
        /// CheckLicenseVersion.
        /// </summary>
        private DateTime? GetFeatureExpirationDate(string featureName, bool versionStrict)
        {
            DateTime? latestDate = null;

            List<ProductLicenseSpecification> productLics = GetProductLicenseSpecifications();

            foreach (ProductLicenseSpecification lic in productLics)
            {
                if (lic != null)
                {
                    string licInfo = lic.GetFeatureLines();
                    lic.GetExpirationDate();
                    if (licInfo != null)
                    {
                        // The feature name is escaped so its characters match literally. The
                        // version pattern needs at least two digits with an optional dot, such as
                        // "12" or "1.5". The date is either d-MMM-yyyy or a single word.
                        Regex r = new Regex("INCREMENT " + Regex.Escape(featureName) + " IISU (\\d+\\.?\\d+) (\\d{1,2}-\\w{3}-\\d{4}|\\w+)");
                        MatchCollection mc = r.Matches(licInfo);
                        foreach (Match m in mc)
                        {
                            string version = m.Groups[1].Value;
                            string sDate = m.Groups[2].Value;

                            if (!versionStrict || CheckLicenseVersion(version))
                            {
                                DateTime date = DateTime.MinValue;
                                // Only the word "permanent" is mapped to DateTime.MaxValue; any
                                // other word goes to DateTime.Parse, which throws FormatException.
                                if (sDate == "permanent")
                                {
                                    date = DateTime.MaxValue;
                                }
                                else
                                {
                                    // en-US formatting lets abbreviated month names such as "Jan"
                                    // parse whatever the current culture is.
                                    DateTimeFormatInfo dtFormatInfo = new CultureInfo("en-US", false).DateTimeFormat;
                                    date = DateTime.Parse(sDate, dtFormatInfo);
                                }
                                if (latestDate == null || latestDate < date)
                                {
                                    latestDate = date;
                                }
                            }
                        }
                    }
                }
            }
            return latestDate;
        }

        /// <summary>
        /// Public form of the lookup; it always requires an acceptable version, as Check's success
        /// path does.
        /// </summary>
        public DateTime? GetFeatureExpirationDate(string feature)
        {
            DateTime? expirationDate = GetFeatureExpirationDate(feature, true);
            return expirationDate;
        }

        private bool _isDisposed;

        private static CommonLibrary _appLibrary;
    }

    /// <summary>
    /// The message shows the date through ToShortDateString, so its format follows the current
    /// culture.
    /// </summary>
    public class LicenseExpiredException : FlexeraException
    {
        public LicenseExpiredException() { }
        public LicenseExpiredException(DateTime date)
            : base("Your license has expired since " + date.ToShortDateString()
            + "! Please contact Depthworks for more information (www.depthworks.example).")
        { }
    }

    /// <summary>
    /// Thrown by Check when the checkout reports a null job handle, carrying the licensing
    /// library's error string.
    /// </summary>
    class JobHandleException : CommonLibraryException
    {
        public JobHandleException()
            : base()
        { }

        public JobHandleException(string message)
            : base(message)
        { }
    }

    /// <summary>
    /// Thrown for failures without a more specific cause, such as exhausted retries or unreadable
    /// expiration data.
    /// </summary>
    public class InternalException : CommonLibraryException
    {
        public InternalException()
            : base()
        { }

        public InternalException(String message)
            : base(message)
        { }
    }
}

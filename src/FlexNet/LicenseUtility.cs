/*
 * Validates installed product licenses and answers expiry and feature questions through one shared
 * instance that is created on first use. Construction installs the activation service and creates
 * the static application library once. It then loads every product from trusted storage, throws on
 * the first product missing the host, restore or time trust bit, and creates the checkout job.
 * Each later query reads storage afresh through Pls, so licenses added or removed meanwhile are
 * seen. Expiry queries consider only products whose feature lines mention version 3.01, and a null
 * date means the license never expires; Check checks a feature out, confirms it has not expired
 * and checks it back in.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace FlexNet
{
    public class LicenseUtility
    {
        // Methods
        private LicenseUtility()
        {
            ActivationServiceInstaller.Install();
            // _appLibrary is static, so the library and the feature handle are set up once per
            // process, while the activation service install above runs on every construction.
            if (_appLibrary == null)
            {
                _appLibrary = CommonLibrary.CreateApplicationLibrary();
                Feature.InitializeHandle();
            }

            LicenseSpecification licSpec = new LicenseSpecification(_appLibrary);
            licSpec.PopulateAllFromTrustedStorage();

            // With no products the constructor throws before the job is created, so isJobValid
            // stays false and Instance stays null for the next attempt.
            if (licSpec.GetNumberProducts() == 0)
                throw new LicenseNotFoundException();

            _pls = new List<ProductLicenseSpecification>();
            for (var i = 0; i < licSpec.GetNumberProducts(); i++)
            {
                var p = licSpec.GetProduct(i);
                var t = p.GetTrustFlags();
                // A product is accepted when it equals fullyTrusted or carries all three of the
                // host, restore and time bits. Otherwise the bits are tested in that order and
                // only the first missing one is reported, so a product lacking both host and time
                // fails on host.
                if (t != TrustFlags.fullyTrusted)
                {
                    Debug.WriteLine(System.Enum.GetName(typeof(TrustFlags), t));
                    // HOST
                    if ((t & TrustFlags.trustHost) != TrustFlags.trustHost)
                    {
                        throw new InvalidProductLicenseSpecification("Host trust flag is invalid. Your license may not be valid for your machine.");
                    }
                    // RESTORE
                    if ((t & TrustFlags.trustRestore) != TrustFlags.trustRestore)
                    {
                        throw new InvalidProductLicenseSpecification("Restore trust flag is invalid. Trusted storage may have been altered.");
                    }
                    // TIME
                    if ((t & TrustFlags.trustTime) != TrustFlags.trustTime)
                    {
                        throw new InvalidProductLicenseSpecification("Time trust flag is invalid. Check that your system time has not been altered.");
                    }
                }
                // Products are kept in storage order and are not deduplicated.
                _pls.Add(p);
            }

            // The job is created only after every product has passed, and isJobValid records that
            // Dispose has a job to free.
            Feature.CreateJob();
            this.isJobValid = true;
            Feature.SetAttribute();
        }

        ~LicenseUtility()
        {
        }
        /// <summary>
        /// Re-reads trusted storage and repeats the constructor's trust checks on every access,
        /// then refills the one shared _pls list in place. A list obtained earlier from this
        /// property therefore changes under its holder, and a trust failure throws from whichever
        /// query touched Pls.
        /// </summary>
        private List<ProductLicenseSpecification> Pls
        {
            get
            {
                LicenseSpecification licSpec = new LicenseSpecification(_appLibrary);
                licSpec.PopulateAllFromTrustedStorage();

                if (licSpec.GetNumberProducts() == 0)
                    throw new LicenseNotFoundException();

                _pls.Clear();
                for (var i = 0; i < licSpec.GetNumberProducts(); i++)
                {
                    var p = licSpec.GetProduct(i);
                    var t = p.GetTrustFlags();
                    if (t != TrustFlags.fullyTrusted)
                    {
                        Debug.WriteLine(System.Enum.GetName(typeof(TrustFlags), t));
                        // HOST
                        if ((t & TrustFlags.trustHost) != TrustFlags.trustHost)
                        {
                            throw new InvalidProductLicenseSpecification("Host trust flag is invalid. Your license may not be valid for your machine.");
                        }
                        // RESTORE
                        if ((t & TrustFlags.trustRestore) != TrustFlags.trustRestore)
                        {
                            throw new InvalidProductLicenseSpecification("Restore trust flag is invalid. Trusted storage may have been altered.");
                        }
                        // TIME
                        if ((t & TrustFlags.trustTime) != TrustFlags.trustTime)
                        {
                            throw new InvalidProductLicenseSpecification("Time trust flag is invalid. Check that your system time has not been altered.");
                        }
                    }
                    _pls.Add(p);
                }
                return _pls;
            }
        }

        // Methods
        public void Dispose()
        {
            // The flag makes repeat calls do nothing, and the job is freed only if the constructor
            // got far enough to create it.
            if (!_isDisposed)
            {
                _isDisposed = true;

                if (isJobValid)
                    Feature.FreeJob();

                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Returns the number of days before the license expires, null if the license never expires. 
        /// </summary>
        public int? LicenseExpireDays
        {
            get
            {
                // Days is truncated toward zero: an expiry 2 days 20 hours away gives 2, and one
                // 10 hours past gives 0, not -1. Exceptions from GetLicenseExpirationDate pass
                // through.
                var date = GetLicenseExpirationDate();
                if (date == null)
                    return null;

                return (date.Value - DateTime.Now).Days;
            }
        }

        /// <summary>
        /// Returns the list of the license names with their related expiration dates. 
        /// </summary>
        /// <returns>The list of the license names with their related expiration dates.</returns>
        public Dictionary<string, DateTime?> GetLicensesExpirations()
        {
            // Several products can map to one display name, and the merge below keeps one date per
            // name.
            var dict = new Dictionary<string, DateTime?>();
            var pls = Pls;
            foreach (var pl in pls)
            {
                var l = pl;
                var newDate = l.GetExpirationDate();
                // The product id is taken apart with regexes. For an id such as "NAME=iisu
                // SDK;VERSION=3.0" the version becomes "3.0" and the name "iisu SDK", and
                // inserting the version after "iisu " yields "iisu 3.0 SDK". Ids without "iisu "
                // keep their bare name.
                var lVersion = Regex.Replace(l.GetProductId(), ".*;VERSION=", "");
                var licenseName = Regex.Replace(l.GetProductId(), "NAME=", "");
                licenseName = Regex.Replace(licenseName, ";VERSION=.*", "");
                licenseName = Regex.Replace(licenseName, "iisu ", "iisu " + lVersion + " ");
                DateTime? oldDate;
                // When merging, a null date means no expiry. A stored null is never replaced;
                // otherwise a null new date replaces the stored one, and between two dates the
                // later one is kept.
                if (dict.TryGetValue(licenseName, out oldDate))
                {
                    if (oldDate != null)
                    {
                        if (newDate != null && !(oldDate < newDate))
                            continue;
                        dict[licenseName] = newDate;
                    }
                }
                else
                    dict.Add(licenseName, newDate);
            }

            return dict;
        }

        /// <summary>
        /// Returns the latest license expiration date. 
        /// </summary>
        public DateTime? GetLicenseExpirationDate()
        {
            // The outer loop rescans while a product or its feature lines come back null, allowing
            // at most 10 such failures across all passes before giving up.
            var hasNullProduct = true;
            int hasNullProductTimeout = 10;
            DateTime? date;
            do
            {
                // date restarts at MinValue on each pass, so a partial earlier scan cannot leak
                // into the result.
                date = DateTime.MinValue;
                var pls = Pls;
                if (pls.Count == 0)
                    throw new LicenseNotFoundException();
                hasNullProduct = false;
                foreach (var pl in pls)
                {
                    var l = pl;
                    if (l == null)
                    {
                        hasNullProduct = true;
                        --hasNullProductTimeout;
                        break;
                    }
                    var newDate = l.GetExpirationDate();
                    string productFeatLines = null;
                    // Feature lines are requested up to 10 times for the current product before
                    // the pass is counted as failed.
                    for (int i = 10; productFeatLines == null && i > 0; --i)
                        productFeatLines = l.GetFeatureLines();
                    if (productFeatLines == null)
                    {
                        hasNullProduct = true;
                        --hasNullProductTimeout;
                        break;
                    }
                    // Dots in "3.01" are escaped to "3\.01" so they match literally. The pattern
                    // needs the version with a space on each side somewhere in the feature lines,
                    // and products without it are ignored.
                    var m = Regex.Match(productFeatLines, ".* " + Regex.Replace("3.01", "\\.", "\\.") + " .*");
                    // A matching product with no expiration date ends the search at once: the
                    // license never expires.
                    if (newDate == null && m.Success)
                        return null;
                    if (m.Success && date < newDate)
                        date = newDate;
                }
            } while (hasNullProduct && hasNullProductTimeout > 0);

            // After 10 failed passes the method throws instead of returning a partial date.
            if (hasNullProduct)
                throw new InternalException("Could not retrieve License Expiration date!");

            // MinValue still in place means no product mentioned the version, which is reported as
            // a version problem rather than a missing license.
            if (date == DateTime.MinValue)
                throw new InvalidFeatureVersionException();
            return date;
        }

		public void HasValidLicense()
		{
			// Uses the shared Instance rather than this object. A null expiration (never expires)
			// or a future one returns normally, a past one throws LicenseExpiredException, and
			// errors from the lookup propagate.
			var expiration = Instance.GetLicenseExpirationDate();
			if (expiration != null && expiration < DateTime.Now)
				throw new LicenseExpiredException(expiration.Value);
		}

        /// <summary>
        /// Returns the days of a license feature before the feature expires, if the license feature never expires it 
        /// returns null, if the license feature expiration date is undefined it returns a negative value.
        /// </summary>
        /// <param name="feature">The license feature.</param>
        /// <returns>The days of a license feature before the feature expires.</returns>
        public long? GetFeatureExpireDays(string feature)
        {
            // days starts at -1 and changes only when a dated product is found, so with no product
            // matching both feature and version the check below throws.
            long? days = -1;
            var latestDate = DateTime.MinValue;
            var pls = GetPlsFromFeature(feature, true);
            foreach (var pl in pls)
                if (pl != null)
                {
                    var date = pl.GetExpirationDate();
                    if (date == null)
                        return null;
                    if (latestDate < date)
                    {
                        latestDate = date.Value;
                        // Adding 1 counts the current partial day. An expiry 2 days 5 hours ahead
                        // gives 3, one 10 hours ahead gives 1, and one 1 day 12 hours past gives
                        // 0. Two or more whole days past gives a negative count, and the method
                        // throws.
                        days = (long)((date.Value - DateTime.Now).Days + 1);
                    }
                }

            if (days < 0 && days != null)
                throw new InternalException("Could not retrieve the number of days before expiration.");
            return days;
        }

        public void Check(string featureName)
        {
            // Checks the feature at version 3.01 for a quantity of 1.
            Check(featureName, "3.01", 1);
        }

        private void Check(string featureName, string version, int quantity)
        {
            // Up to five failed checkouts are retried. On success the feature is checked back in
            // right away, so Check verifies access without holding the feature after it returns.
            var toRetry = 5;
            while (true)
            {
                var retVal = Feature.CheckOut(featureName, version, quantity);
                switch (retVal)
                {
                    case Feature.ReturnValues.success:
                        // Even a successful checkout is rejected if the latest version-matching
                        // expiry is in the past.
                        var expiration = GetFeatureExpirationDate(featureName);
                        if (expiration != null && expiration < DateTime.Now)
                            throw new LicenseExpiredException(expiration.Value);
                        Feature.CheckIn(featureName);
                        return;
                    case Feature.ReturnValues.jobhandleNull:
                        throw new JobHandleException(Feature.GetErrorString());
                    case Feature.ReturnValues.failed:
                        // A failed checkout is diagnosed in stages. First, no product naming the
                        // feature at all means the feature is unlicensed. Next comes an expiry
                        // test, which itself throws when no product matches the version. Last, no
                        // product naming the feature with version 3.01 is reported as a version
                        // problem. Only when all stages pass is the checkout retried.
                        var pls = GetPlsFromFeature(featureName, false);
                        var licCount = pls.Count;
                        if (licCount == 0)
                            throw new InvalidFeatureException(featureName);

                        expiration = GetFeatureExpirationDate(featureName);
                        if (expiration != null && expiration < DateTime.Now)
                            throw new LicenseExpiredException(expiration.Value);

                        pls = GetPlsFromFeature(featureName, true);
                        licCount = pls.Count;
                        if (licCount == 0)
                            throw new InvalidFeatureVersionException();

                        toRetry--;
                        if (toRetry <= 0)
                            throw new InternalException("An error occured when checking the feature !" + Feature.GetErrorString() + " Please contact our support team at support@examplesoft.example");

                        // break leaves the switch, not the while loop, so control returns to
                        // CheckOut for another attempt.
                        break;
                    default:
                        // Any other return value throws immediately, without retrying.
                        throw new InternalException(Feature.GetErrorString());
                }
            }
        }

        /// <summary>
        /// Returns the feature expiration date.
        /// </summary>
        /// <param name="feature">The license feature.</param>
        /// <returns>The feature expiration date.</returns>
        public DateTime? GetFeatureExpirationDate(string feature)
        {
            // Returns the latest date among products naming the feature with version 3.01; any
            // such product without a date makes the result null.
            DateTime? date = DateTime.MinValue;
            var pls = GetPlsFromFeature(feature, true);
            if (pls.Count == 0)
                throw new InvalidFeatureVersionException();

            foreach (var pl in pls)
            {
                var newDate = pl.GetExpirationDate();
                if (newDate == null)
                    return null;
                if (date < newDate)
                    date = newDate;
            }
            return date;
        }

        private List<ProductLicenseSpecification> GetPlsFromFeature(string featureName, bool versionStrict)
        {
            var pls = new List<ProductLicenseSpecification>();
            // Reading Pls re-reads trusted storage, so each call reflects the current licenses and
            // can throw the same trust and not-found exceptions.
            var plsTmp = Pls;
            foreach (var pltmp in plsTmp)
            {
                var pl = pltmp;
                if (pl != null)
                {
                    string productFeatLines = pl.GetFeatureLines();
                    if (productFeatLines != null)
                    {
                        if (versionStrict)
                        {
                            // featureName goes into the pattern unescaped, so it is read as a
                            // regular expression. The strict pattern needs the name and, later,
                            // the literal version, each with spaces around it; the loose pattern
                            // below needs only the name.
                            var m = Regex.Match(productFeatLines, ".* " + featureName + " .* " + Regex.Replace("3.01", "\\.", "\\.") + " .*");
                            if (m.Success)
                                pls.Add(pl);
                        }
                        else
                        {
                            var m = Regex.Match(productFeatLines, ".* " + featureName + " .*");
                            if (m.Success)
                                pls.Add(pl);
                        }
                    }
                }
            }
            return pls;
        }

        // Fields
        public static LicenseUtility Instance
        {
            get
            {
                // The instance is created on first access; if the constructor throws, _instance
                // stays null and the next access tries again.
                if (_instance == null)
                {
                    _instance = new LicenseUtility();
                }
                return _instance;
            }
        }

        private static LicenseUtility _instance;
        /// <summary>
        /// Shared with Pls, which clears and refills this list on every read.
        /// </summary>
        private List<ProductLicenseSpecification> _pls;
        private bool isJobValid = false;
        private bool _isDisposed = false;
        private static CommonLibrary _appLibrary;

    }
}

/*
 * Defines the licensing exceptions, each derived from one common base exception, so callers can
 * catch every license failure together or by kind. The public types signal an invalid feature
 * license, a feature license that no longer fits the software version, and an invalid product
 * license specification. The internal types mark failures while creating, populating or getting a
 * license specification.
 */
using System;

namespace FlexNet {
    /// <summary>
    /// Exception when a license error occur on an application feature (license issue)
    /// </summary>
    public class InvalidFeatureException : FlexeraException
    {
        public InvalidFeatureException() : base("The license is not valid for this feature (please contact the GarteMex Support Team)") { }

        /// <summary>
        /// Puts the feature name into the message, so the failing feature shows up in logs.
        /// </summary>
        public InvalidFeatureException(string featureName) : base("Invalid license key for " + featureName + " (please contact the GarteMex Support Team)") { }
    }

    public class InvalidFeatureVersionException : FlexeraException
    {
        public InvalidFeatureVersionException() : base("The license is not valid anymore with current software version number (please contact the GarteMex Support Team)") { }
        /// <summary>
        /// Uses the caller's message unchanged, with no support hint added as in the parameterless
        /// form.
        /// </summary>
        public InvalidFeatureVersionException(string message) : base(message) { }
    }

    public class InvalidProductLicenseSpecification : FlexeraException
    {
        public InvalidProductLicenseSpecification() : base() { }
        public InvalidProductLicenseSpecification(string message) : base(message) { }
    }

    /// <summary>
    /// Internal, so code outside this assembly can catch this and the following types only through
    /// the base exception type.
    /// </summary>
    internal class CreateLicenseSpecException : FlexeraException
    {
        public CreateLicenseSpecException() : base() { }
        public CreateLicenseSpecException(string message) : base(message) { }
    }

    internal class LicenseSpecPopulateFromTSException : FlexeraException
    {
        public LicenseSpecPopulateFromTSException() : base() { }
        public LicenseSpecPopulateFromTSException(string message) : base(message) { }
    }

    internal class LicenseSpecPopulateAllFromTSException : FlexeraException
    {
        public LicenseSpecPopulateAllFromTSException() : base() { }
        public LicenseSpecPopulateAllFromTSException(string message) : base(message) { }
    }

    internal class LicenseSpecGetException : FlexeraException
    {
        public LicenseSpecGetException() : base() { }
        public LicenseSpecGetException(string message) : base(message) { }
    }


} // namespace FlexNet

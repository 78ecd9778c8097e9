/*
 * Raised when a license or feature is past its expiration date; the date form puts that date, in
 * short format, into the message.
 */
using System;

namespace FlexNet
{
    public class LicenseExpiredException : FlexeraException
    {
        public LicenseExpiredException() : base(){}
        public LicenseExpiredException(DateTime date) :
            base("Your license has expired since " + date.ToShortDateString() + "! Please contact Examplesoft for more information (www.examplesoft.example).") { }
    }
}

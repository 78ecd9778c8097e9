/*
 * Signals that no license was found. The parameterless constructor supplies a fixed message
 * telling the user to activate through the license manager.
 */
namespace FlexNet
{
    public class LicenseNotFoundException : FlexeraException
    {
        public LicenseNotFoundException()
			: base("License not found. Activate your license with the license manager. Please contact GarteMex for more information (www.gartemex.example).")
        { }

        public LicenseNotFoundException(string message) : base(message) { }
    }
}

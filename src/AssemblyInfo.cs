using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security;

// General Information about this assembly.
[assembly: AssemblyTitle("iisuNet Library")]
[assembly: AssemblyVersion("3.0.0")]

// Assembly use restriction
[assembly: AllowPartiallyTrustedCallers]
[assembly: SecurityTransparent]

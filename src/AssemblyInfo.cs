using System;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

// General Information about this assembly.
[assembly: AssemblyVersion("3.0.0")]

// Assembly use restriction
[assembly: AllowPartiallyTrustedCallers]
[assembly: SecurityTransparent]
// The following GUID is for the ID of the typelib if this project is exposed to COM
[assembly: Guid("fc262e94-760c-4925-8d25-c541e3148477")]
// General Information about an assembly is controlled through the following set of attributes.Change those attribute values to modify the information associated with an assembly.
[assembly: AssemblyDescription("Wrapper of the .NET interface of the iisu C-API. For more information about Iisu visit http://www.sdk-portal.example")]
[assembly: AssemblyConfigurationAttribute("")]
[assembly: AssemblyTitleAttribute("Iisu .NET library")]
[assembly: NeutralResourcesLanguageAttribute("en-US")]

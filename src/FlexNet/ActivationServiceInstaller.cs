/*
 * Installs and removes the activation service through a native installer library, passing the
 * company and product names from CommonLibrary. Both methods decide success by comparing the
 * installer's byte result with 0x01, then read the installer's last error code as an
 * InstallationCodes value. Install switches the process current directory to the SDK bin folder
 * around the native call. A failure that qualifies throws InstallError carrying the code's
 * description; other codes that are not treated as normal are written to the event log.
 */
using System;
using System.Runtime.InteropServices;


namespace FlexNet
{
	class ActivationServiceInstaller
	{
		private const uint Success = 0x01 ;
		private const uint Failure = 0x02 ;

		[DllImport("FNP_Act_Installer", CharSet = CharSet.Ansi)]
		private static extern byte fnpActSvcInstallWin(string publisher, string product);

		[DllImport("FNP_Act_Installer", CharSet = CharSet.Ansi)]
		private static extern byte fnpActSvcUninstallWin(string publisher, string product);

		[DllImport("FNP_Act_Installer", CharSet = CharSet.Ansi)]
		private static extern uint fnpActSvcGetLastErrorWin();


		public static void Install()
		{

			// redirect current dir to <IISU_SDK_DIR>/bin in order
			// for installation to be able to find flexlm DLLs
			string prevDir = System.Environment.CurrentDirectory;
			// The switch happens only when IISU_SDK_DIR is set and non-empty; for example, D:\Sdk
			// becomes D:\Sdk\bin for the duration of the call. The current directory is
			// process-wide, so other threads see the change too.
			string sdkDir = System.Environment.GetEnvironmentVariable("IISU_SDK_DIR");
			if ( !string.IsNullOrEmpty(sdkDir)) {
				sdkDir = System.IO.Path.Combine(sdkDir, "bin");
				System.Environment.CurrentDirectory = sdkDir;
			}
			



			// Success means the byte result equals 0x01. Any other byte value counts as failure.
			bool success = (fnpActSvcInstallWin(CommonLibrary.CompanyName(), CommonLibrary.ProductName()) == Success);

			// restore current dir if need be after installation
			if ( !string.IsNullOrEmpty( sdkDir )) {
				System.Environment.CurrentDirectory = prevDir ;
			}      

			InstallationCodes status = (InstallationCodes)fnpActSvcGetLastErrorWin();
			// A failed install throws only when the code is below 2001. For example, a failure
			// reporting 2500 falls through to the switch and is logged instead. A successful
			// install never throws, whatever its code.
			if ( !success && (int)status < 2001 )
				throw new InstallError(CommonLibrary.GetDescriptionForEnum(status)) ;

			// Three codes are treated as normal outcomes and ignored. Every other code, including
			// one reported after a successful install, is written to the event log with its
			// description.
			switch ( status )
			{
				case InstallationCodes.noExtendedInfo:
					break ;
				case InstallationCodes.acceptableVersionInstalled:
					break;
				case InstallationCodes.noUpgradeRequired:
					break;

				default:
					CommonLibrary.WriteToEventLog("Activation Service Installation: " + CommonLibrary.GetDescriptionForEnum(status));
					break;
			}
		}

		public static void UnInstall()
		{
			bool success = (fnpActSvcUninstallWin(CommonLibrary.CompanyName(), CommonLibrary.ProductName()) == Success);
            
			InstallationCodes status = (InstallationCodes)fnpActSvcGetLastErrorWin();
			if ( !success )
				throw new InstallError(CommonLibrary.GetDescriptionForEnum(status)) ;
              
			// Unlike Install, any failure throws regardless of its code. After a success, only a
			// nonzero code is logged.
			if ( (int)status != 0 ) {
				CommonLibrary.WriteToEventLog("Activation Service UnInstallation: " + CommonLibrary.GetDescriptionForEnum(status));
			}
		}

	}

	///<summary> This exceptions is used to indicate that something happened during either the installation or uninstallation process.</summary>
	class InstallError : Exception 
	{
		/// <summary> Constructs an InstallError without message</summary>
		public InstallError() 
		{
		}

		/// <summary> Constructs an InstallError with a message.</summary>
		/// <param name="message"> message to be displayed by inherited ToString() </param>
		public InstallError( string message) : base( message ) 
		{
		}	
	};

}

using System;
using System.Diagnostics;
using System.Reflection;
using System.ComponentModel;
using System.Runtime.InteropServices;


namespace FlexNet
{
	/// <summary>
	/// This is a function wrapper for the FlexNet CommonLibrary.
	/// </summary>
	/// <remarks>
	/// The CommonLibrary is where all of the utility functions for activation 
	/// reside.  If you have a CommonLibrary you can retrieve error messages, use 
	/// a proxy server, create an activateLibraryStorage object, and some 
	/// administration functions.
	/// </remarks>
	internal class CommonLibrary : IDisposable
	{

		#region Flexnet static and const definitions

		/// <summary>
		/// The external false value for flex boolean values
		/// </summary>
		internal const uint FlexFalse = 0;
		/// <summary>
		/// The external true value for flex boolean values
		/// </summary>
		internal const uint FlexTrue = 1;

		/// <summary>
		/// Callback function called with the old and new activation status each time the activation status changes.
		/// </summary>
		/// <param name="userData">The callerData parameter from <see cref="SetStatusCallback"/> method</param>
		/// <param name="oldStatus">The old status as a bit mask of <see cref="ActivationStatus"/></param>
		/// <param name="newStatus">The new status as a bit mask of <see cref="ActivationStatus"/></param>
		/// <returns>Returns [0] for success. Otherwise an error code as shown in <see cref="ActivationReturnValues"/></returns>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate uint StatusCallback(IntPtr userData, uint oldStatus, uint newStatus);


		/// <summary>
		/// These imports use StdCall and ANSI strings: managed strings go in as single-byte text,
		/// and returned pointers are read with PtrToStringAnsi.
		/// </summary>
		[DllImport("lmgract.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		private static extern InitReturnValues flxActCommonLibraryInit(string runtimepath);

		[DllImport("lmgract.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		private static extern uint flxActCommonHandleOpen(out IntPtr handle, ActivationModes mode, out ActivationError error);

		[DllImport("lmgract.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		private static extern uint flxActCommonHandleClose(IntPtr handle);

		[DllImport("lmgract.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		private static extern void flxActCommonLibraryCleanup();

		[DllImport("lmgract.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		private static extern void flxActCommonHandleGetError(IntPtr handle, out ActivationError error);

		[DllImport("lmgract.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		private static extern uint flxActCommonHandleSetRemoteServer(IntPtr handle, string targetServer);

		[DllImport("lmgract.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		private static extern IntPtr flxActCommonHandleGetRemoteServer(IntPtr handle);

		[DllImport("lmgract.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		private static extern uint flxActCommonHandleSetCommType(IntPtr handle, CommunicationTypes communicationType);

		[DllImport("lmgract.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		private static extern CommunicationTypes flxActCommonHandleGetCommType(IntPtr handle);

		/// <summary>
		/// The delegate is turned into a native function pointer for this call only. The native
		/// side keeps that pointer, so the caller must keep the delegate object referenced for as
		/// long as it stays registered; once it is collected, the pointer is no longer valid.
		/// </summary>
		[DllImport("lmgract.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		private static extern uint flxActCommonHandleSetStatusCallback(IntPtr handle, StatusCallback callback, IntPtr callerData);
		[DllImport("lmgract.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		private static extern uint flxActCommonHandleSetProxyDetails(IntPtr handle, UInt64 port, string host, string userid, string password);

		[DllImport("lmgract.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
		private static extern IntPtr flxActCommonHandleGetLastOpsErrorString(IntPtr handle);

		#endregion

		#region Properties

		/// <summary>
		/// The library's internal handle
		/// </summary>
		public IntPtr Handle
		{
            get { return _handle; }
            set { _handle = value; }
		}
        private IntPtr _handle = IntPtr.Zero;

		#endregion

		/// <summary>
		/// Sets up the library and prepares for activation with the current working directory.
        /// Objects and methods related to activation are stored in a unique library object.
		/// </summary>
		/// <remarks>
		/// To manage proxy settings use the method <b>SetProxy</b>.
		/// This method initializes the library with the current working directory as the library path.
		/// This library path is where your treasure file will be searched for.
		/// If you would like to store your treasure file in a different directory
		/// please use <b>CreateApplicationLibrary(string actLibPath)</b>.
		/// </remarks>
		public static CommonLibrary CreateApplicationLibrary()
		{
			return CreateApplicationLibrary(null);
		}

		/// <summary>
		/// Sets up the application library and prepares for activation with the provided library path.
		/// Objects and methods related to activation are stored in a unique library object.
		/// </summary>
		/// <param name="actLibPath">Activation library path used to find the treasure file. Defaults to the current working directory.</param>
		public static CommonLibrary CreateApplicationLibrary(string actLibPath)
		{
            // The library must be initialized before a handle can be opened. If either step
            // throws, no object reaches the caller.
            CommonLibrary cLibrary = new CommonLibrary();
            cLibrary.InitializeLibrary(actLibPath);
            cLibrary.OpenHandle(ActivationModes.application);
            return cLibrary;
		}

		/// <summary>
		/// Default constructor
		/// </summary>
		public CommonLibrary()
		{
		}

		/// <summary>
		/// Intializes the activation library.
		/// </summary>
		/// <remarks>
		/// To manage proxy settings use the method <b>SetProxy</b>.
		/// This method initializes the library with the current working directory as the library path.
		/// This library path is where your treasure file will be searched for.
		/// If you would like to store your treasure file in a different directory
		/// please use <b>CreateApplicationLibrary(string actLibPath)</b>.
		/// </remarks>
		public void InitializeLibrary()
		{
			InitializeLibrary(null);
		}
		/// <summary>
		/// Sets up the library and prepares for activation with the provided library path.
		/// </summary>
		/// <param name="actLibPath">Activation library path used to find the treasure file. Defaults to the current working directory.</param>
		/// <remarks>
		/// To manage proxy settings use the method <b>SetProxy</b>.
		/// This library path is where your treasure file will be searched for.  
		/// <para/>
		/// If the <c>IISU_SDK_DIR</c> environment variable is defined, its <c>bin</c> folder is used
		/// as the working directory while the activation library is initialized.
		/// </remarks>
		public void InitializeLibrary(string actLibPath)
		{
			// Initialization temporarily changes the process-wide working directory, which every
			// thread sees until it is put back below. The old value is kept so it can be restored.
			string oldWorkingDir = Environment.CurrentDirectory;
			string sdkLibPath = Environment.GetEnvironmentVariable("IISU_SDK_DIR");
			if (!string.IsNullOrEmpty(sdkLibPath))
			{
				// For example, IISU_SDK_DIR set to C:\iisu gives C:\iisu\bin. The native init then
				// runs with that folder as working directory, so relative lookups made during init
				// are taken against the SDK bin folder rather than the caller's directory.
				sdkLibPath = System.IO.Path.Combine(sdkLibPath, "bin");
				Environment.CurrentDirectory = sdkLibPath;
			}

			InitReturnValues initReturnValue = flxActCommonLibraryInit(actLibPath);

			// The directory is restored only when it was changed above, so it is left untouched
			// when the variable is unset or empty.
			if (!string.IsNullOrEmpty(sdkLibPath))
			{
				Environment.CurrentDirectory = oldWorkingDir;
			}

			switch (initReturnValue)
			{
				case InitReturnValues.success:
				// alreadyLoaded counts as success, so a second initialization in the same process
				// does not throw.
				case InitReturnValues.alreadyLoaded:
					return;
				default:
					// Any other result throws InitException carrying the Description text of the
					// returned value.
					throw new InitException(GetDescriptionForEnum(initReturnValue));
			}
		}

		/// <summary>
		/// Opens a new handle to the activation library and sets the operation mode to the provided value.
		/// The previous handle is not destroyed, but will not be able to make calls to the library.
		/// Each open valid handle must be closed with <b>CloseHandle</b>.  If you attempt to close
		/// the library or change the communication type without closing each of your active handles,
		/// an exception may be thrown.
		/// </summary>
		public void OpenHandle(ActivationModes activationMode)
		{
			ActivationError error;

			IntPtr handle;
			// The native call returns FlexFalse (0) on failure and fills error. Handle is assigned
			// only on success, so a failed open leaves the previous handle value in place.
			if (flxActCommonHandleOpen(out handle, activationMode, out error) == FlexFalse)
				throw new OpenHandleException(GetDescriptionForEnum(error.majorError));
			Handle = handle;
		}

		/// <summary>
		/// Closes the current handle of the activation library.  After a closed handle,
		/// you should not attempt to change settings or otherwise modify data on your activation object.
		/// Each open valid handle must be closed with <b>CloseHandle</b>.  If you attempt to close
		/// the library or change the communication type without closing each of your active handles,
		/// an exception may be thrown.
		/// </summary>
		public void CloseHandle()
		{
			if(flxActCommonHandleClose(Handle) != FlexTrue)
				throw new CloseHandleException("Failed to close activation handle.");
		}

		/// <summary>
		/// Cleans up the activation library and frees its memory.
		/// If activations or administration objects are still in memory,
		/// unexpected results could occur.
		/// </summary>
		public void Cleanup()
		{
            // This frees the library for the whole process, not just this handle.
            flxActCommonLibraryCleanup();
		}

		/// <summary>
		/// Returns the last FlexNet error generated. 
		/// <para />
		/// Note that this error code is the error from the last FlexNet call made on this
		/// handle.  If the error was a transient error and you retry the operation, the
		/// error code will change.  You should always check this error directly after your
		/// last FlexNet call.
		/// </summary>
		public ActivationError GetLastError()
		{
			ActivationError error;
			// The result reflects only the most recent call on this handle, so read it right after
			// the call that failed.
			flxActCommonHandleGetError(Handle, out error);
			return error;
		}

		/// <summary>
		/// Returns a human-readable string describing the last error of the activation handle.
		/// </summary>
		/// <remarks>
		/// This method is intended to provide troubleshooting information for customer support.
		/// <para />
		/// Note that this error code is the error from the last FlexNet call made on this
		/// handle.  If the error was a transient error and you retry the operation, the
		/// error code will change.  You should always check this error directly after your
		/// last FlexNet call.
		/// </remarks>
		public string GetLastErrorDescription()
		{
			// Only majorError is turned into text; the other parts of the error are not reported.
			return GetDescriptionForEnum(GetLastError().majorError);
		}

		/// <summary>
		/// Returns the last trace log signature generated. 
		/// <para />
		/// Note that this signature is the signature from the last FlexNet call made on this
		/// handle.  If the operation is retried, the signature will change.  You should always check the signature directly after
		/// your last FlexNet call.
		/// </summary>
		public string GetLastOperationsErrorDescription()
		{
			// A null pointer from the native call gives a null string.
			IntPtr s = flxActCommonHandleGetLastOpsErrorString(Handle);
			return System.Runtime.InteropServices.Marshal.PtrToStringAnsi(s);
		}

		/// <summary>
		/// Returns the error description of any FlexNet error.  
		/// <para />
		/// This method is intended to provide troubleshooting information for customer support.
		/// </summary>
		public static string GetDescriptionForEnum(Enum value)
		{
			// The member is looked up by name. A value with no single named member, such as a raw
			// code cast to the enum or a combination of flags, has no field, and "Unknown Error"
			// is returned.
			FieldInfo fi = value.GetType().GetField(value.ToString());

			if (fi == null) 
				return "Unknown Error";

			// The Description text is preferred; without one, the member name is returned.
			DescriptionAttribute[] attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

			if (attributes.Length > 0)
				return attributes[0].Description;
			return value.ToString();
		}

		/// <summary>
		/// Assigns a reference FlexNet license server to the activation library that 
		/// will be used for both activation requests, and deactivation requests. 
		/// <para />
		/// If you define this value, the activation library will make calls to your 
		/// specified server.  If this value is not defined, the activation library 
		/// will extract the server information from the loaded activation context.
		/// <para />
		/// It is not possible to validate this value while calling SetActivationServer,
		/// validation will happen during the firt outbound activation request.
		/// <para />
		/// <para />
		/// <b>Use the following naming conventions for specifying servers:</b>
		/// <para /> 
		/// License file (use when using a license file to connect to a license server):<br/>
		/// license_file_path <br />
		/// Local Host: (On Windows only)<br /> 
		/// @localhost <br />
		/// Port@host: <br />
		/// port@host <br />
		/// 2053@licserver.example <br />
		/// License file list (use to connect to a license server using a license file list):<br/>
		///	license_file_path1[{;|:}license_file_path2]... <br />
		/// Port@host list: <br />
		///	port@host1[{;|:}port@host2]... <br />
		/// </summary>
		public void SetActivationServer(string serverAddress)
		{
			// The server string is not validated here; a bad value only shows up on the first
			// outbound request. The error text is read right after the failing call, before
			// another call on this handle replaces it.
			if (flxActCommonHandleSetRemoteServer(Handle, serverAddress) == FlexFalse)
				throw new SetServerException(GetLastErrorDescription());
		}

		/// <summary>
		/// Retrieves the reference FlexNet license server that is used
		/// for all activation and deactivation requests on this library.
		/// </summary>
		public string GetActivationServer()
		{
		    IntPtr tmp = flxActCommonHandleGetRemoteServer(Handle);
            return System.Runtime.InteropServices.Marshal.PtrToStringAnsi(tmp);
		}

		/// <summary>
		/// Sets the connectivity model for activation on this handle.
		/// Hosted activation can only be used if the selected activation context defines 
		/// a hosted activation service.
		/// </summary>
		/// <param name="communicationType">One of the enumerated activation types to set the communication library to.</param>
		public void SetCommunicationType(CommunicationTypes communicationType)
		{
			// Hosted activation fails here unless the loaded activation context defines a hosted
			// service.
			if (flxActCommonHandleSetCommType(Handle, communicationType) == FlexFalse)
				throw new SetCommunicationTypeException(GetLastErrorDescription());
		}

		/// <summary>
		/// Retrieves the connectivity model for activation on this handle.
		/// </summary>
		public CommunicationTypes GetCommunicationType()
		{
			return flxActCommonHandleGetCommType(Handle);
		}

		/// <summary>
		/// Sets the callback function called each time the activation status changes.
		/// Typically, this will be after a Basic Activation is performed, because the
		/// call to Basic Activation can change the status.
		/// </summary>
		/// <param name="callback">The callback function to be called.
		/// Each parameter is a 32-bit (unsigned) bit mask of <see cref="ActivationStatus"/>.
		/// </param>
		/// <param name="callerData">The context passed to the callback function that is
		/// specific to the caller.
		/// </param>
		public void SetStatusCallback(StatusCallback callback, IntPtr callerData)
		{
			// Keep callback referenced after this returns, because the native side holds only a
			// function pointer to it.
			if (flxActCommonHandleSetStatusCallback(Handle, callback, callerData) == FlexFalse)
				throw new SetCallbackException(GetLastErrorDescription());
		}

        /// <summary>
        /// Define the proxy to use to contact the publisher licensing web server.
        /// </summary>
        /// <remarks>
        /// This method is used to configure the automatic communication to a proxy server.  This proxy is used 
        /// only for communication with the publisher cloud servers.  An activation library inside a default
        /// firewall will automatically attempt to find the default proxy server and use it without
        /// input from the application.
        /// <para />
        /// <b>Disabling Automatic Proxy Discovery</b>
        /// <para />
        /// One common need of customers is to prevent the activation DLL from attempting to call out to the
        /// network in any way.  This integration method will to accomplish that using the activation API:
        /// <code>
        /// commonLibrary.SetProxy(null, 0, null, null);
        /// </code>
        /// Such a case should be considered carefully, because it will disable the device checkout method
        /// of license activation - that uses the  Activation Control Portal (or Production Control Portal)
        /// <para />
        /// Remote Activation (using an activation code) will still be supported.
        /// </remarks>
        public void SetProxy(string host, int port, string userName, string password)
        {
			// The int port is widened to 64 bits, and a negative value wraps: for example, -1
			// becomes 18446744073709551615. Pass 0 or a positive port. Null host and port 0 turn
			// off automatic proxy discovery, as the remarks describe.
			if (flxActCommonHandleSetProxyDetails(Handle, (ulong) port, host, userName, password) == FlexFalse)
				throw new SetProxyException(GetLastErrorDescription());
        }

        /// <summary>
        /// Writes a message to the Windows Event Log.
        /// </summary>
        public static void WriteToEventLog(string message)
        {
            // The source falls back to "FlexNet" when there is no entry assembly or it has no
            // product attribute.
            string logsource = ProductName();
            if (string.IsNullOrEmpty(logsource)) logsource = "FlexNet";

            // "." is the local machine. WriteEntry registers the source when it does not exist
            // yet, which needs administrative rights.
            EventLog eEventLog = new EventLog(string.Empty, ".", logsource);
            eEventLog.WriteEntry(message);
        }

        /// <summary>
        /// Returns the product name for this programs entry assembly
        /// </summary>
        /// <returns>Process ProductName</returns>
        public static string ProductName()
        {
            // GetEntryAssembly returns null when the process was started from unmanaged code.
            Assembly assembly = Assembly.GetEntryAssembly();
            if (assembly == null)
                return string.Empty;

            object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);

            if (attributes == null || attributes.Length == 0)
                return string.Empty;

            string name = ((AssemblyProductAttribute)attributes[0]).Product;
            return name;
        }

        /// <summary>
        /// Returns the Company Name for this CommonLibrary
        /// </summary>
        /// <returns>Process CompanyName</returns>
        public static string CompanyName()
        {
            // Unlike ProductName, this reads the attribute of this library's own assembly, not the
            // entry assembly.
            Assembly assembly = Assembly.GetExecutingAssembly();

            if (assembly == null)
                return string.Empty;

            object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);

            if (attributes == null || attributes.Length == 0)
                return string.Empty;

            string name = ((AssemblyCompanyAttribute)attributes[0]).Company;
            return name;
        }

		#region IDisposable Members
		/// <summary>
		/// Releases properly all resources associated with this object.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			// Everything has already been released, so the finalizer does not need to run.
			System.GC.SuppressFinalize(this);
		}
		#region Dispose by GC and/or methods
		/// <summary>
		/// Undisposed object flag
		/// </summary>
		bool disposed = false;

		/// <summary>
		/// Override destructor to ensure all resources are released.
		/// </summary>
		~CommonLibrary()
		{
			// The finalizer passes false, and on that path no native call is made; only an
			// explicit Dispose closes the handle and cleans up the library.
			Dispose(false);
		}


		/// <summary>
		/// Releases the resources associated with this object.
		/// </summary>
		/// <param name="disposing">
		/// <c>true</c> indicates a call from a Dispose method.
		/// <c>false</c> indicates a call from the destructor.
		/// </param>
		private void Dispose(bool disposing)
		{
			// This guard prevents closing the handle and cleaning up the library twice.
			if (disposed)
			{
				// don't dispose more than once
				return;
			}

			if (disposing)
			{
				// Release resources

				// Clean up unmanaged resources here
				if (Handle != IntPtr.Zero)
					CloseHandle();
				// Cleanup runs only after the handle is closed; cleaning up the library while
				// handles are still open may fail, as the remarks above warn.
				Cleanup();
			}
			disposed = true;
		}
		#endregion
		#endregion IDisposable Members

	}

}

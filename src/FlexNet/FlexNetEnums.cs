/*
 * Three internal enums whose members each carry a Description attribute with a readable message,
 * so a raw numeric value can be shown as text by reading the attribute through reflection.
 * InstallationCodes reports the outcome of installing or removing a driver or service. Status
 * names the stages of a request. TrustFlags holds bit values for trust checks. Every member has an
 * explicit number, so reordering the declarations leaves each value unchanged.
 */
using System.ComponentModel;

namespace FlexNet
{
    /// <summary>
    /// Codes fall into two ranges. 0 and 2001 to 2007 describe completed outcomes; 2005 is not
    /// declared. 1001 to 1010 and 1100 describe conditions that stopped or delayed the operation.
    /// Casting an unlisted int such as 2005 still yields an InstallationCodes value, but one with
    /// no Description attribute.
    /// </summary>
    internal enum InstallationCodes : int
    {
        [Description("There is no additional information about the Activation Service installation.")]
        noExtendedInfo = 0,
        [Description("The installed driver was older than the new driver so it was upgraded.")]
        upgraded = 2001,
        [Description("The new driver is the same as or older than the installed driver so no upgrade is required")]
        noUpgradeRequired = 2002,
        [Description("There was not a driver on the system so the new one was installed.")]
        installed = 2003,
        [Description("The installed driver has been successfully removed from the system.")]
        uninstalled = 2004,
        [Description("A driver or service is in use and cannot be updated until a reboot, but an acceptable version is installed.")]
        acceptableVersionInstalled = 2006,
        [Description("No more licenses exists, so the directory structure has been removed.")]
        licenseUninstalled = 2007,
        [Description("The system requires a reboot to complete the operation.")]
        rebootRequired = 1001,
        [Description("The driver is in use install/uninstall will fail, try shutting down all other apps then try again. Otherwise reboot if it failed this way a second time.")]
        driverInUse = 1002,
        [Description("Failed to copy new driver to system, may not be at source, or cannot copy to destination folder.")]
        cannotCopyDriver = 1003,
        [Description("Unable to delete the driver from disk, might have a share violation or have no access rights.")]
        cannotDeleteDriver = 1004,
        [Description("Failed to start a service/driver that is required.")]
        cannotStart = 1005,
        [Description("Could not stop the current service, either for an upgrade or uninstall. It may be in use, try shutting down all other apps and then try again.  Otherwise reboot if it failed this way a second time.")]
        cannotStop = 1006,
        [Description("Access has been denied to a resource, either a service or a file, or the registry. Administrator privilege is required to resolve this problem.")]
        accessDenied = 1007,
        [Description("The path for the source or destination is invalid (ex: too long or not set)")]
        invalidPath = 1008,
        [Description("The service is disabled and we are unable to restart it. Could be in use. A reboot may resolve this.")]
        serviceDisabled = 1009,
        [Description("The system is in a unrecoverable state left over from a previous uninstall, install, or upgrade.  To successfully run the command you must first reboot, then run it again.")]
        unrecoverableState = 1010,
        [Description("The current OS is not supported.")]
        unsupportedOS = 1100
    }

    /// <summary>
    /// Values 4 to 11 follow the descriptions' sequence from creating a request to done, while 0 to
    /// 3 are error, success, not set and caller cancellation. Error is 0, so a default-initialized
    /// Status reads as error, not notSet.
    /// </summary>
    internal enum Status : int
    {
        [Description("Error")]
        error = 0,
        [Description("Success")]
        success = 1,
        [Description("Not set")]
        notSet = 2,
        [Description("Cancelled by caller")]
        cancelledByCaller = 3,
        [Description("Creating request")]
        creatingRequest = 4,
        [Description("Request created")]
        requestCreated = 5,
        [Description("Context created")]
        contextCreated = 6,
        [Description("Connected to remote server")]
        connected = 7,
        [Description("Request Sent")]
        requestSent = 8,
        [Description("Polling for response")]
        polling = 9,
        [Description("Waiting for response")]
        waiting = 10,
        [Description("Done")]
        done = 11
    }

    /// <summary>
    /// Single-bit values that combine with bitwise OR; fullyTrusted is 7, the OR of 1, 2 and 4. To
    /// test one flag, AND with it: 5 (trustRestore with trustTime) ANDed with trustHost gives 0, so
    /// host trust is not set.
    /// </summary>
    internal enum TrustFlags : uint
    {
        [Description("Not trusted.")]
        untrusted = 0u,
        [Description("Restore flag set to trusted")]
        trustRestore = 1u,
        [Description("Host flag set to trusted")]
        trustHost = 2u,
        [Description("Time trust flag set to trusted")]
        trustTime = 4u,
        [Description("All the trust flags are set to trusted")]
        fullyTrusted = 7u
    }
}

using System.ComponentModel;

namespace FlexNet
{
    enum InitReturnValues
    {
        /// <summary>
        /// Members after success take 1 through 7 implicitly from their order; adding or moving one
        /// shifts them.
        /// </summary>
        [Description("Success")]
        success,
        /// <summary>
        /// Activation library was not found at the path and name specified.This is likely to be because the path 
        /// <para>
        /// has been incorrectly specified either in the call to flxActCommonLibraryInit, in the preptool 
        /// </para>
        /// <para>
        /// configuration file, or in the libpath environment variable.
        /// </para>
        /// </summary>
        [Description("Activation library was not found at the path and name specified. This is likely to be because the path has been incorrectly specified either in the call to flxActCommonLibraryInit, in the preptool configuration file, or in the libpath environment variable.")]
        notFound,
        /// <summary>
        /// Activation library could not be loaded. This may be because the file could not be opened, or is 
        /// <para>
        /// corrupted in some way.
        /// </para>
        /// </summary>
        [Description("Activation library could not be loaded. This may be because the file could not be opened, or is corrupted in some way.")]
        notLoaded,
        /// <summary>
        /// The product has been installed on a platform that is not supported.
        /// </summary>
        [Description("The product has been installed on a platform that is not supported.")]
        platformNotSupported,
        /// <summary>
        /// Initialization of activation library failed.
        /// </summary>
        [Description("Initialization of activation library failed.")]
        initFailed,
        /// <summary>
        /// Unable to allocate resources.
        /// </summary>
        [Description("Unable to allocate resources.")]
        allocationFailed,
        /// <summary>
        /// This build of the utility has not been processed using the preptool.
        /// </summary>
        [Description("This build of the utility has not been processed using the preptool.")]
        preptoolNotUsed,
        /// <summary>
        /// Activation library has already been loaded.
        /// </summary>
        [Description("Activation library has already been loaded.")]
        alreadyLoaded,
        /// <summary>
        /// The licensing service is not installed.
        /// </summary>
        [Description("The licensing service is not installed.")]
        serviceNotInstalled = 20,
        /// <summary>
        /// Not enough rights to talk to service.Set service to start automatically to resolve this.
        /// </summary>
        [Description("Not enough rights to talk to service. Set service to start automatically to resolve this.")]
        insufficientRights
    }
}

using System.Runtime.InteropServices;
using System.ComponentModel;

namespace FlexNet
{
    /// <summary>
    /// Sequential layout so the three fields match the native struct order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct ActivationError
    {
        /// <summary>
        /// A uint-sized enum, so the field occupies four bytes like the two uint fields after it.
        /// </summary>
        public ActivationErrors majorError;
        public uint minorErrorNo;
        public uint systemErrorNo;
    }

    enum ActivationErrors : uint
    {
        /// <summary>
        /// badParameter is 50001 and each following member adds one until the next explicit value.
        /// </summary>
        baseError = 50000,
        /// <summary>
        /// Error caused by an invalid parameter in the function.
        /// </summary>
        [Description("Error caused by an invalid parameter in the function.")]
        badParameter,
        /// <summary>
        /// Insufficient memory.
        /// </summary>
        [Description("Insufficient memory.")]
        cantMalloc,
        /// <summary>
        /// This is an internal error.
        /// </summary>
        [Description("This is an internal error.")]
        openError,
        /// <summary>
        /// This is an internal error.
        /// </summary>
        [Description("This is an internal error.")]
        closeError,
        /// <summary>
        /// Initialization of API failed.
        /// </summary>
        [Description("Initialization of API failed.")]
        initFailed,
        /// <summary>
        /// Generate activation request failed.
        /// </summary>
        [Description("Generate activation request failed.")]
        activationRequestFailed,
        /// <summary>
        /// Generate return request failed.
        /// </summary>
        [Description("Generate return request failed.")]
        returnRequestFailed,
        /// <summary>
        /// Generate repair request failed.
        /// </summary>
        [Description("Generate repair request failed.")]
        repairRequestFailed,
        /// <summary>
        /// Error when deleting a fulfillment record.
        /// </summary>
        [Description("Error when deleting a fulfillment record.")]
        deleteFailed = 50010,
        /// <summary>
        /// No matching fulfillment record.
        /// </summary>
        [Description("No matching fulfillment record.")]
        cantFind,
        /// <summary>
        /// Corrupt or incomplete trusted storage or ASR.
        /// </summary>
        [Description("Corrupt or incomplete trusted storage or ASR.")]
        internalError,
        /// <summary>
        /// Invalid index parameter in API function that requires an index value.
        /// </summary>
        [Description("Invalid index parameter in API function that requires an index value.")]
        invalidIndex = 50014,
        /// <summary>
        /// Specified ASR not found.
        /// </summary>
        [Description("Specified ASR not found.")]
        noAsrFound = 50016,
        /// <summary>
        /// Failed to add ASR to trusted storage.
        /// </summary>
        [Description("Failed to add ASR to trusted storage.")]
        addAsrFailed,
        /// <summary>
        /// Failed to send request or receive a response for an unspecified reason.
        /// </summary>
        [Description("Failed to send request or receive a response for an unspecified reason.")]
        sendReceiveFailed,
        /// <summary>
        /// Failed to process response for an unspecified reason.
        /// </summary>
        [Description("Failed to process response for an unspecified reason.")]
        processResponseFailed,
        /// <summary>
        /// Response corrupted.
        /// </summary>
        [Description("Response corrupted.")]
        unknownResponse,
        /// <summary>
        /// This ASR has been activated. It can only be activated once so this request has been refused.
        /// </summary>
        [Description("This ASR has been activated. It can only be activated once so this request has been refused.")]
        asrAlreadyActivated,
        /// <summary>
        /// Cannot perform requested action because there is an outstanding short code transaction. Only one short code transaction for a given alias can be in progress at 
        /// <para>
        /// any one time.
        /// </para>
        /// </summary>
        [Description("Cannot perform requested action because there is an outstanding short code transaction. Only one short code transaction for a given alias can be in progress at any one time.")]
        shortCodePending = 50023,
        /// <summary>
        /// Create a short code activation failure.
        /// </summary>
        [Description("Create a short code activation failure.")]
        shortCodeActivationFailed,
        /// <summary>
        /// Create a short code repair failure.
        /// </summary>
        [Description("Create a short code repair failure.")]
        shortCodeRepairFailed,
        /// <summary>
        /// Create a short code return failure.
        /// </summary>
        [Description("Create a short code return failure.")]
        shortCodeReturnFailed,
        /// <summary>
        /// Cancel a short code transaction failure.
        /// </summary>
        [Description("Cancel a short code transaction failure.")]
        shortCodeCancelFailed,
        /// <summary>
        /// Error while processing a short code response.
        /// </summary>
        [Description("Error while processing a short code response.")]
        shortCodeResponseFailed,
        /// <summary>
        /// ASR specified in short code function does not support short codes.
        /// </summary>
        /// <remarks>or</remarks>
        /// <para>
        /// Short code ASR specified for use in embedded activation.
        /// </para>
        [Description("ASR specified in short code function does not support short codes.\r\nor\r\nShort code ASR specified for use in embedded activation.")]
        shortCodeUnsupported,
        /// <summary>
        /// Failed to load trusted storage or specified ASR.
        /// </summary>
        [Description("Failed to load trusted storage or specified ASR.")]
        loadFailed,
        /// <summary>
        /// Failed to disable fulfillment record in trusted storage.
        /// </summary>
        [Description("Failed to disable fulfillment record in trusted storage.")]
        disableFailed,
        /// <summary>
        /// The connection to the license server or Operations server timed out.
        /// </summary>
        [Description("The connection to the license server or Operations server timed out.")]
        timedOut,
        /// <summary>
        /// The license server or Operations server did not have enough licenses to satisfy the activation request. Note that the license server will only provide 
        /// <para>
        /// licenses that can be served from a single fulfillment record.
        /// </para>
        /// </summary>
        [Description("The license server or Operations server did not have enough licenses to satisfy the activation request. Note that the license server will only provide licenses that can be served from a single fulfillment record.")]
        insufficientLIcenses,
        /// <summary>
        /// Server does not support this request type. Normally this occurs when the request is corrupted.
        /// </summary>
        [Description("Server does not support this request type. Normally this occurs when the request is corrupted.")]
        invalidRequestType,
        /// <summary>
        /// The license server has no fulfillment records that match this request.
        /// </summary>
        [Description("The license server has no fulfillment records that match this request.")]
        noMatchingFulfillment,
        /// <summary>
        /// The request is invalid.
        /// </summary>
        [Description("The request is invalid.")]
        invalidRequest,
        /// <summary>
        /// A return request has been sent to a license server that is not the one that served this fulfillment record.
        /// </summary>
        [Description("A return request has been sent to a license server that is not the one that served this fulfillment record.")]
        returnOutOfChain,
        /// <summary>
        /// Return request rejected because maximum count will be exceeded. The maximum count records the original number of licenses in a fulfillment record on a 
        /// <para>
        /// license server.
        /// </para>
        /// </summary>
        [Description("Return request rejected because maximum count will be exceeded. The maximum count records the original number of licenses in a fulfillment record on a license server.")]
        maximumCountExceeded,
        /// <summary>
        /// Repair request rejected because the specified number of repairs have already been completed for this fulfillment record.
        /// </summary>
        [Description("Repair request rejected because the specified number of repairs have already been completed for this fulfillment record.")]
        insufficientRepairCount,
        /// <summary>
        /// Error returned by the Operations server.
        /// </summary>
        [Description("Error returned by the Operations server.")]
        operationsError,
        /// <summary>
        /// Failed to connect to the license server or Operations server.
        /// </summary>
        [Description("Failed to connect to the license server or Operations server.")]
        connectionFailed,
        /// <summary>
        /// Error with SSL certificate provided.
        /// </summary>
        [Description("Error with SSL certificate provided.")]
        sslError,
        /// <summary>
        /// Return not allowed because it would orphan fulfillment records created from the fulfillment to be returned.
        /// </summary>
        [Description("Return not allowed because it would orphan fulfillment records created from the fulfillment to be returned.")]
        returnIncomplete,
        /// <summary>
        /// Error occurred during call to flxActCommonRepairLocalTrustedStorage.
        /// </summary>
        [Description("Error occurred during call to flxActCommonRepairLocalTrustedStorage.")]
        localRepair,
        /// <summary>
        /// A FlexEnabled application has requested activation from a license server that uses an earlier version of fulfillment records.
        /// </summary>
        [Description("A FlexEnabled application has requested activation from a license server that uses an earlier version of fulfillment records.")]
        unsupportedRequestVersion,
        /// <summary>
        /// A FlexEnabled application has received a response from a license server that contains a fulfillment record that it cannot process.
        /// </summary>
        [Description("A FlexEnabled application has received a response from a license server that contains a fulfillment record that it cannot process.")]
        unsupportedResponse,
        /// <summary>
        /// Configuration Error
        /// </summary>
        [Description("Configuration Error")]
        configurationError
    }
}

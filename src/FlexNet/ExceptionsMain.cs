/*
 * Names activation modes, communication targets and a callback's continue-or-cancel answer as
 * enums; their numeric values identify each choice.
 */
namespace FlexNet
{
    /// <summary>
    /// Defines the possible values for the iActivationMode field of FlxConnections structure. 
    /// </summary>
    enum ActivationModes
    {
        [System.ComponentModel.Description("Enables activation transactions with client mode trusted storage. Use this mode when creating a handle for an application activation utility.")]
        application,
        [System.ComponentModel.Description("Enables activation transactions with server mode trusted storage. Use this mode when creating a handle for a server activation utility.")]
        server
    }

    /// <summary>
    /// Values are explicit: none is 0, licenseServer 1, operationsServer 4, so 2 and 3 match no
    /// member.
    /// </summary>
    enum CommunicationTypes
    {
        none,
        licenseServer = 1,
        operationsServer = 4
    }

    enum CallbackReturn
    {
        continueRequest,
        cancelRequest
    }
}

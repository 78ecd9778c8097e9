using System.Linq;
using System.ComponentModel;

namespace FlexNet
{
    /// <summary>
    /// Defines the possible values for the iFlxFulfillType field in each 
    /// <para>
    /// FlxFulfillmentRecordHeader structure.
    /// </para>
    /// </summary>
    enum FulfillmentTypes : uint
    {
        /// <summary>
        /// The type of fulfillment record is unknown.
        /// </summary>
        [Description("Unknown")]
        unknown,
        /// <summary>
        /// The fulfillment record is a trial.
        /// </summary>
        [Description("Trial")]
        trial,
        /// <summary>
        /// The fulfillment record is a short code.
        /// </summary>
        [Description("Short Code")]
        shortCode,
        /// <summary>
        /// Reserved for future use. Currently represents a concatenation of trial and short code fulfillment 
        /// <para>
        /// records.
        /// </para>
        /// </summary>
        [Description("Emergency")]
        emergency,
        /// <summary>
        /// The fulfillment record has been activated from a license server and the transaction is not overdrawn.
        /// </summary>
        [Description("Served Activation")]
        servedActivation,
        /// <summary>
        /// The Fulfilment Record has been activated from a license server and the transaction IS overdrawn.
        /// </summary>
        [Description("Served Overdraft Activation")]
        servedOverdraftActivation,
        /// <summary>
        /// The fulfillment record has been activated from a publisher activation utility and the transaction is not 
        /// <para>
        /// overdrawn.
        /// </para>
        /// </summary>
        [Description("Publisher Activation")]
        publisherActivation,
        /// <summary>
        /// The fulfillment record has been activated from a publisher activation utility and the transaction IS overdrawn.
        /// </summary>
        [Description("Publisher Overdraft Activation")]
        publisherOverdraftActivation,
        /// <summary>
        /// The fulfillment record licenses a suite of products rather than one product.
        /// </summary>
        [Description("Suite")]
        suite
    }
}

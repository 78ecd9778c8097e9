/*
 * Immutable error record holding an error code, the id of the module that raised it, a message and
 * an optional nested error of the same type. The constructor fills all four fields and the
 * properties only read them back. Success is derived from the code alone, and ToString prints the
 * code, module, message and success flag but not the nested error.
 */
namespace Iisu
{
    /// <summary>
    /// Basic error class including an error code and a status code
    /// </summary>
    public class Error
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Error" /> class.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <param name="moduleID">The module id.</param>
        /// <param name="message">The message.</param>
        /// <param name="childError">The child error.</param>
        public Error(ErrorCodes errorCode, uint moduleID, string message, Error childError)
        {
            // No argument is checked, so a null message or a null child error is stored and
            // returned as is.
            _errorCode = errorCode;
            _moduleID  = moduleID;
            _message   = message;
            _child     = childError;
        }

        private readonly ErrorCodes _errorCode;
        private readonly uint       _moduleID;
        private readonly string     _message;
        /// <summary>
        /// Another Error, so errors can form a chain that is walked through Child until it returns
        /// null.
        /// </summary>
        private readonly Error      _child;

        /// <summary>
        /// Gets the error code.
        /// </summary>
        /// <value>
        /// The error code.
        /// </value>
        public ErrorCodes ErrorCode
        {
            get { return _errorCode; }
        }

        /// <summary>
        /// Gets a value indicating success.
        /// </summary>
        /// <value>
        /// <c>true</c> if success; otherwise, <c>false</c>.
        /// </value>
        public bool Success
        {
            // Only the exact ErrorCodes.Success value counts; any other code gives false,
            // including values with no named member.
            get { return _errorCode == ErrorCodes.Success; }
        }

        /// <summary>
        /// Gets the module id.
        /// </summary>
        /// <value>
        /// The module id.
        /// </value>
        public uint ModuleID
        {
            get { return _moduleID; }
        }

        /// <summary>
        /// Gets the message.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        public string Message
        {
            get { return _message; }
        }

        /// <summary>
        /// Gets the child.
        /// </summary>
        /// <value>
        /// The child.
        /// </value>
        public Error Child
        {
            get { return _child; }
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // The child is left out, so a nested error must be printed separately through Child; a
            // null message prints as empty quotes.
            return string.Format("[Error] Success:{0} ModuleID: {1} ErrorCode:{2} Message:\"{3}\"", Success, ModuleID,
                                 ErrorCode,
                                 Message);
        }
    }
}

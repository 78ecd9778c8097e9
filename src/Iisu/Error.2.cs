using Iisu.PInvoke;
using Iisu.PInvoke.Interop;

namespace Iisu
{
    /// <summary>
    /// Encapsulates an error by combining an <c>ErrorCode</c> with a module <c>ID</c> and related <c>Message</c>.
    /// </summary>
    public class Error
    {
        /// <summary>
        /// Errors can nest via Child, forming a chain from the outer to the inner cause.
        /// </summary>
        private readonly ErrorCodes _errorCode;
        private readonly uint _moduleID;
        private readonly string _message;
        private readonly Error _child;

        /// <summary>
        /// childError may be null when there is no underlying cause.
        /// </summary>
        public Error(ErrorCodes errorCode, uint moduleID, string message, Error childError)
        {
            this._errorCode = errorCode;
            this._moduleID = moduleID;
            this._message = message;
            this._child = childError;
        }

        /// <summary>
        /// The <c>ErrorCode</c> associated with this error.
        /// </summary>
        public ErrorCodes ErrorCode { get { return this._errorCode; } }

        /// <summary>
        /// Indicates whether or not the method succeeded by determining if the <c>ErrorCode</c> is 
        /// set to <c>ErrorCodes.Success</c>.
        /// </summary>
        public bool Success { get { return this._errorCode == ErrorCodes.Success; } }

        /// <summary>
        /// The module <c>ID</c> of this error.
        /// </summary>
        public uint ModuleID { get { return this._moduleID; } }

        /// <summary>
        /// The message attached to this error.
        /// </summary>
        public string Message { get { return this._message; } }

        /// <summary>
        /// A potential child <c>Error</c> associated with this error.
        /// </summary>
        public Error Child { get { return this._child; } }

        public override string ToString()
        {
            // Child is not included, so only the outermost error is shown.
            return string.Format("[Error] Success:{0} ModuleID: {1} ErrorCode:{2} Message:\"{3}\"",this.Success,this.ModuleID,this.ErrorCode,this.Message);
        }
    }
}

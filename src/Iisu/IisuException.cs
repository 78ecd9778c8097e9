using System;
using System.Linq;

namespace Iisu {
    /// <summary>
    /// Base Exception of the .NET API.
    /// </summary>
    public abstract class IisuException : Exception {
        /// <summary>
        /// Abstract with internal constructors, so only this library creates these exceptions;
        /// callers catch the base to handle both kinds.
        /// </summary>
        internal IisuException(string message)
        : base(message) {
        }
        internal IisuException(string message, Exception innerException)
            : base(message, innerException) {
        }
    }

    /// <summary>
    /// Base Exception of the native API.
    /// It corresponds to an exception raised from native code.
    /// </summary>
    public class NativeIisuException : IisuException {
        private readonly ErrorCodes _errorCode;

        internal NativeIisuException(string message, ErrorCodes errorCode)
            : base(message) {
            _errorCode = errorCode;
        }
        internal NativeIisuException(string message, ErrorCodes errorCode, Exception innerException)
            : base(message, innerException) {
            _errorCode = errorCode;
        }
        /// <summary>
        /// The kind of error raised by the native library.
        /// </summary>
        public ErrorCodes ErrorCode {
            get { return _errorCode; }
        }

        public override string ToString() {
            // Shows the error code both by name and as its number.
            return string.Format("[NativeIisuException] {0} ({1}) - {2}", _errorCode, (uint)_errorCode, this.Message);
        }
    }

    /// <summary>
    /// Base Exception of the DotNet API.
    /// It corresponds to an exception raised in the managed code environnement.
    /// </summary>
    public class DotNetIisuException : IisuException {
        internal DotNetIisuException(string message) : base(message) {
        }
        internal DotNetIisuException(string message, Exception innerException) : base(message, innerException) {
        }

        public override string ToString() {
            // The inner exception, often the native one, is appended in full.
            return string.Format("[DotNetIisuException] {0}, {1}", Message, InnerException);
        }
    }
}

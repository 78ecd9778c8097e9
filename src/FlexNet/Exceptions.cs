/*
 * Defines the exceptions for activation failures, all derived from one abstract base so a caller
 * can catch every such failure with a single type. The CommonLibrary wrapper throws the internal
 * subclasses when a native call reports failure. Their messages come from an enum's description or
 * from the handle's last error.
 */
using System;

namespace FlexNet
{
    /// <summary>
    /// The base is abstract and its constructors are protected, so it is only created through a
    /// subclass. Catching it covers both library-call failures and a missing license.
    /// </summary>
    public abstract class FlexeraException : Exception
    {
        protected FlexeraException() {}
        protected FlexeraException(string message) : base(message) {}
    }

    public class CommonLibraryException : FlexeraException
    {
        public CommonLibraryException() {}
        public CommonLibraryException(string message) : base(message) {}
    }

    /// <summary>
    /// These step-specific types are internal, so code outside this assembly can catch them only as
    /// CommonLibraryException or one of its bases.
    /// </summary>
    class InitException : CommonLibraryException
    {
        public InitException() {}
        public InitException(string message) : base(message) {}
    }
    class OpenHandleException : CommonLibraryException
    {
        public OpenHandleException() { }
        public OpenHandleException(string message) : base(message) { }
    }
    class CloseHandleException : CommonLibraryException
    {
        public CloseHandleException() { }
        public CloseHandleException(string message) : base(message) { }
    }
    class SetServerException : CommonLibraryException
    {
        public SetServerException() { }
        public SetServerException(string message) : base(message) { }
    }
    class SetCommunicationTypeException : CommonLibraryException
    {
        public SetCommunicationTypeException() { }
        public SetCommunicationTypeException(string message) : base(message) { }
    }
    class SetCallbackException : CommonLibraryException
    {
        public SetCallbackException() { }
        public SetCallbackException(string message) : base(message) { }
    }
    class SetProxyException : CommonLibraryException
    {
        public SetProxyException() { }
        public SetProxyException(string message) : base(message) { }
    }


    
}

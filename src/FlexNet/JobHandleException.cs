/*
 * Raised when feature checkout reports a null job handle; carries the library's error text.
 */
namespace FlexNet
{
	class JobHandleException : CommonLibraryException
	{
		public JobHandleException() : base() { }
		public JobHandleException(string message) : base(message) { }
	}
}

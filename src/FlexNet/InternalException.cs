/*
 * Raised for license failures the code cannot classify, such as exhausted retries.
 */
namespace FlexNet
{
	public class InternalException : CommonLibraryException
    {
        public InternalException() : base(){}
		public InternalException(string message) : base(message) { }
    }
}

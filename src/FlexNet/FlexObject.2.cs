using System.Runtime.InteropServices;
using System;
namespace FlexNet
{
    internal abstract class FlexObject : IDisposable
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void CleanupDelegate(IntPtr handle);

        protected CommonLibrary AppLibrary;
        protected IntPtr Handle = IntPtr.Zero;
        protected bool Disposed;
        protected CleanupDelegate HandleDelete;
        public FlexObject(CommonLibrary appLibrary, CleanupDelegate cleanup)
        {
            AppLibrary = appLibrary;
            HandleDelete = cleanup;
        }
        public IntPtr GetHandle()
        {
            // This returns zero once the object has been disposed with a cleanup delegate.
            return Handle;
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        ~FlexObject()
        {
            Dispose(false);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (Disposed)
                return;

            // The handle is zeroed after deletion so a second Dispose does not delete it again. A
            // null delegate means this object never frees the handle. This also runs on the
            // finalizer path.
            if (Handle != IntPtr.Zero && HandleDelete != null)
            {
                HandleDelete(Handle);
                Handle = IntPtr.Zero;
            }
            Disposed = true;
        }
        #endregion IDisposable
    }

}

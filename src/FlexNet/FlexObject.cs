/*
 * Base class for objects that wrap a native handle: subclasses set Handle and supply a cleanup
 * delegate. Disposal, whether explicit or through the finalizer, calls that delegate once and
 * zeroes the handle.
 */
using System;

namespace FlexNet
{
    abstract class FlexObject : IDisposable
    {
        protected CommonLibrary AppLibrary;
        protected IntPtr Handle = IntPtr.Zero;
        protected bool Disposed = false;
        /// <summary>
        /// The Cdecl attribute sets the calling convention used when a CleanupDelegate is
        /// marshalled to or from a native function pointer.
        /// </summary>
        [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public delegate void CleanupDelegate(IntPtr handle);

        protected CleanupDelegate HandleDelete;

        public FlexObject(CommonLibrary appLibrary, CleanupDelegate cleanup)
        {
            AppLibrary = appLibrary;
            HandleDelete = cleanup;
        }
        public IntPtr GetHandle()
        {
            return Handle;
        }

        // Implementation of IDisposable.
        public void Dispose()
        {
            Dispose(true);
            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        // Finalization (destructor) implementation.
        ~FlexObject()
        {
            // The finalizer passes false, and the core method frees only the native handle, so
            // both paths release the same thing.
            Dispose(false);
        }

        // Core Dispose() method
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!this.Disposed)
            {
                // Free unmanaged resources.
                if (Handle != IntPtr.Zero && HandleDelete != null)
                {
                    // Zeroing the handle and setting Disposed keep a second Dispose or the
                    // finalizer from freeing the handle again. With no delegate or a zero handle
                    // nothing is freed, but the object still counts as disposed.
                    HandleDelete(Handle);
                    Handle = IntPtr.Zero;
                }

                // Note disposing has been done.
                Disposed = true;
            }
        }
    }
}

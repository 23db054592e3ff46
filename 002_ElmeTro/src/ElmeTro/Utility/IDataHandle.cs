using System;

namespace ElmeTro.Utility
{
    /// <summary>
    /// Represents a disposable data handle that is used by the framework.
    /// </summary>
    public interface IDataHandle : IDisposable
    {
        /// <summary>
        /// Gets the length of the data handle.
        /// </summary>
        /// <value>The length.</value>
        int Length { get; }

        /// <summary>
        /// Gets the IntPtr for the data.
        /// </summary>
        /// <returns>The pointer.</returns>
        IntPtr GetPointer();

        /// <summary>
        /// Releases the pointer gotten with <see cref="GetPointer()"/>. 
        /// Calling this, if IDataHandle is valid, invalidates the pointer gotten from  <see cref="GetPointer()"/>.
        /// This method will properly handle nulled pointers.
        /// If you call this with a <see cref="GetPointer()"/> that is not from this IDataHandle, expect a crash.
        /// This function is basically a "nullable version" of the CLR's GC.KeepAlive().
        /// </summary>
        /// <param name="pointer">Pointer.</param>
        void ReleasePointer(IntPtr pointer);
    }
}

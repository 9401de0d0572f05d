using System;

namespace AGATHA_Resources
{
    /// <summary>
    /// A view model that releases its resources in OnDispose. Dispose runs OnDispose only once.
    /// </summary>
    public class DisposableVM : BaseVM, IDisposable
    {
        private bool _isDisposed;

        public void Dispose()
        {
            if (_isDisposed) return;
            _isDisposed = true;
            OnDispose();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Overrides release their own resources and call the base.
        /// </summary>
        protected virtual void OnDispose()
        {
        }
    }
}

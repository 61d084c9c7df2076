/*
 * Keeps waiting TaskCompletionSources and completes every one with the same value on Signal, then
 * forgets them. A lock on the waiter list serialises Add, Signal and Dispose. Waiters added with a
 * token are cancelled when that token fires, through registrations released on Signal or Dispose.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Elretra.Tools.Helpers
{
    public class TcsMgr<C> : IDisposable
    {
        public void Add(TaskCompletionSource<C> tcs, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (tcs != null)
            {
                lock (_tcsList)
                {
                    // The default token can never be cancelled, so no registration is made for it.
                    if (cancellationToken != default(CancellationToken))
                        _registrations.Add(cancellationToken.Register(() => { tcs.TrySetCanceled(cancellationToken); }, false));
                    _tcsList.Add(tcs);
                }
            }
        }

        public void Dispose()
        {
            lock (_tcsList)
            {
                DisposeRegistrations();
            }
        }

        public void Signal(C c)
        {
            lock (_tcsList)
            {
                foreach (var waiter in _tcsList)
                {
                    // TrySetResult skips a waiter that was already cancelled instead of throwing.
                    waiter.TrySetResult(c);
                }
                _tcsList.Clear();
                DisposeRegistrations();
            }
        }

        private void DisposeRegistrations()
        {
            foreach (var r in _registrations)
                r.Dispose();
            _registrations.Clear();
        }

        readonly List<TaskCompletionSource<C>> _tcsList = new List<TaskCompletionSource<C>>();
        readonly List<CancellationTokenRegistration> _registrations = new List<CancellationTokenRegistration>();
    }
}

/*
 * Disposable service contract, started and stopped, exposed to COM as an IUnknown-based interface
 * under a fixed GUID.
 */
using System;
using System.Runtime.InteropServices;

namespace Cysaren.License
{
    [ComVisible(true)]
    [Guid("e524460f-1705-49c0-9715-c904ecf64517")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface INetworkCheckServer : IDisposable
    {
        #region Public methods

        void Start();

        void Stop();

        #endregion
    }
}

/*
 * Dispose half of the channel factory wrapper: it shuts the ChannelFactory down once, closing it
 * gracefully when possible and aborting it when it is faulted or when Close fails with a
 * communication or timeout error.
 */
using System;
using System.ServiceModel;

namespace Cysaren.ServiceModel.Clients
{
    public partial class WcfServiceClientChannelFactory<TWcfContract>
    {
        bool mDisposed = false;

        protected virtual void Dispose(bool pDisposeManaged)
        {
            // mDisposed turns every later call into a no-op.
            if (!mDisposed)
            {
                if (pDisposeManaged)
                {
                    ChannelFactory<TWcfContract> lChannelFactory = ChannelFactory;
                    try
                    {
                        // Close on a faulted communication object throws, so a faulted factory
                        // goes straight to Abort, which tears it down without the closing
                        // handshake.
                        if (lChannelFactory.State == CommunicationState.Faulted)
                            lChannelFactory.Abort();
                        else
                            lChannelFactory.Close();
                    }
                    catch (CommunicationException)
                    {
                        lChannelFactory.Abort();
                    }
                    catch (TimeoutException)
                    {
                        lChannelFactory.Abort();
                    }
                }

                // Set even when only unmanaged cleanup was asked for, so a later Dispose(true) no
                // longer closes the factory.
                mDisposed = true;
            }
        }
    }
}

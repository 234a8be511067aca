/*
 * Builds WCF client channels for a contract from a binding, an endpoint URI and an optional
 * endpoint identity. The constructors compute the URI once through
 * CreateEndpointUriForContractType. They take the machine, port and suffix either from a
 * WcfClientEndpointConfiguration or from separate arguments. The ChannelFactory property creates
 * the WCF factory lazily from the stored values, and CreateChannel wraps each new proxy in a
 * WcfClientChannel. Subclasses reach the stored values through the protected properties and can
 * override ChannelFactory, as the duplex variant does.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Cysaren.ServiceModel.Configuration;

namespace Cysaren.ServiceModel.Clients
{
    public partial class WcfServiceClientChannelFactory<TWcfContract> : WcfServiceBase, IDisposable
    {
        bool mChannelFactoryCreated = false;

        ChannelFactory<TWcfContract> _ChannelFactory = null;
        /// <summary>
        /// Null unless an identity-taking constructor or the configuration supplies one. It decides
        /// which EndpointAddress form ChannelFactory builds.
        /// </summary>
        readonly EndpointIdentity _EndpointIdentity = null;
        readonly Uri _EndpointUri = null;
        readonly Binding _UsedBinding;

        protected EndpointIdentity EndpointIdentity
        {
            get { return _EndpointIdentity; }
        }

        protected Uri EndpointUri
        {
            get { return _EndpointUri; }
        }

        protected Binding UsedBinding
        {
            get { return _UsedBinding; }
        }

        //
        // Summary:
        //     Gets the System.ServiceModel.ChannelFactory`1 used to produce channels.
        //
        // Returns:
        //     The factory that produces channels of type TChannel.
        virtual public ChannelFactory<TWcfContract> ChannelFactory
        {
            get
            {
                // The getter is virtual so that CreateChannel uses whatever factory a subclass
                // supplies. The factory is created on the first read and reused, so every channel
                // from this instance shares it.
                if (_ChannelFactory == null)
                {
                    if (EndpointIdentity != null)
                    {
                        _ChannelFactory = new ChannelFactory<TWcfContract>(UsedBinding, new EndpointAddress(EndpointUri, EndpointIdentity));
                    }
                    else
                    {
                        _ChannelFactory = new ChannelFactory<TWcfContract>(UsedBinding, new EndpointAddress(EndpointUri));
                    }

                }
                return _ChannelFactory;
            }
        }
        #region Constructor
        /// <summary>
        /// Reads the connection id and host for the base class, then takes the binding, URI suffix,
        /// port and identity from the configuration object.
        /// </summary>
        public WcfServiceClientChannelFactory(WcfClientEndpointConfiguration pClientEndpointConfiguration)
            : base(pClientEndpointConfiguration.UriID, pClientEndpointConfiguration.Host)
        {
            _UsedBinding = pClientEndpointConfiguration.Binding;
            _EndpointUri = CreateEndpointUriForContractType(pClientEndpointConfiguration.Binding, typeof(TWcfContract), pClientEndpointConfiguration.EndpointUriSuffix, pClientEndpointConfiguration.Port);
            _EndpointIdentity = pClientEndpointConfiguration.EndpointIdentity;
        }
        /// <summary>
        /// Has no identity or port argument. The URI is built from the binding, the contract type
        /// and the optional suffix.
        /// </summary>
        public WcfServiceClientChannelFactory(string pWcfConnectionId, Binding pBinding, string pServiceMachine = "localhost", string pWcfConnectionIdSuffix = null)
            : base(pWcfConnectionId, pServiceMachine)
        {
            _UsedBinding = pBinding;
            _EndpointUri = CreateEndpointUriForContractType(pBinding, typeof(TWcfContract), pWcfConnectionIdSuffix);
        }
        public WcfServiceClientChannelFactory(string pWcfConnectionId, Binding pBinding, int pServicePort, string pServiceMachine = "localhost", string pWcfConnectionIdSuffix = null)
            : base(pWcfConnectionId, pServiceMachine)
        {
            _UsedBinding = pBinding;
            _EndpointUri = CreateEndpointUriForContractType(pBinding, typeof(TWcfContract), pWcfConnectionIdSuffix, pServicePort);
        }
        /// <summary>
        /// Chains to the constructor without an identity, which builds the URI, and then sets the
        /// readonly identity, which C# allows inside a constructor. The suffix stays null here.
        /// </summary>
        public WcfServiceClientChannelFactory(string pWcfConnectionId, Binding pBinding, EndpointIdentity pEndpointIdentity, string pServiceMachine = "localhost")
            : this(pWcfConnectionId, pBinding, pServiceMachine: pServiceMachine)
        {
            this._EndpointIdentity = pEndpointIdentity;
        }
        public WcfServiceClientChannelFactory(string pWcfConnectionId, Binding pBinding, EndpointIdentity pEndpointIdentity, int pServicePort, string pServiceMachine = "localhost")
            : this(pWcfConnectionId, pBinding, pServicePort, pServiceMachine)
        {
            this._EndpointIdentity = pEndpointIdentity;
        }
        #endregion
        //
        // Summary:
        //     Creates a new WcfClientChannel`1 instance of a contract.
        //
        // Returns:
        //     The WcfClientChannel`1 instance that implements the contract.
        public WcfClientChannel<TWcfContract> CreateChannel()
        {
            // Each call yields a separate proxy sharing the cached factory. The caller owns the
            // returned wrapper and disposing it closes or aborts that proxy.
            return new WcfClientChannel<TWcfContract>(ChannelFactory.CreateChannel());
        }

        #region IDisposable Member

        public void Dispose()
        {
            // Dieser Code wird hinzugefügt, um das Dispose-Muster richtig zu implementieren.
            Dispose(true);
            GC.SuppressFinalize(this);

        }
        #endregion
    }
}

/*
 * Extends the client channel factory to duplex contracts, where the service calls back into a
 * client-side callback object. The ChannelFactory override lazily builds a DuplexChannelFactory
 * bound to that callback, so the inherited CreateChannel also yields duplex proxies.
 * DefaultChannel keeps one shared wrapped channel under a lock. It replaces that channel whenever
 * it is no longer open, disposing the old one first. Handlers added through OnDefaultChannelClosed
 * and OnDefaultChannelFaulted are attached to each new underlying channel as it is created.
 */
using System;
using System.ServiceModel;
using System.Threading;
using Cysaren.ServiceModel.Configuration;

namespace Cysaren.ServiceModel.Clients
{
    public class WcfDuplexServiceClientChannelFactory<TWcfContract, TWcfCallback> : WcfServiceClientChannelFactory<TWcfContract>
        where TWcfContract : class, ITestChannel
        where TWcfCallback : class
    {
        /// <summary>
        /// Passed to the DuplexChannelFactory and to every InstanceContext, so callbacks from all
        /// channels of this factory are dispatched to this one object.
        /// </summary>
        readonly TWcfCallback _CallbackObjectInstance;
        WcfClientChannel<TWcfContract> _DefaultChannel;
        /// <summary>
        /// Guards DefaultChannel only; the ChannelFactory getter and the event accessors do not
        /// take this lock.
        /// </summary>
        readonly object _PadLock = new object();
        /// <summary>
        /// These are the combined handler lists for the default channel's raw Closed and Faulted
        /// events. They are hooked to the underlying communication object, so handlers receive that
        /// object as sender, not the WcfClientChannel wrapper.
        /// </summary>
        EventHandler _ChannelInstanceClosed = null;
        EventHandler _ChannelInstanceFaulted = null;
        DuplexChannelFactory<TWcfContract> _ChannelFactory = null;

        bool mChannelFactoryCreated = false;
        #region CTOR
        /// <summary>
        /// Each constructor forwards the endpoint details to the base and stores the callback. The
        /// base fixes the binding, URI and identity, which the ChannelFactory override reads later.
        /// </summary>
        public WcfDuplexServiceClientChannelFactory(WcfClientEndpointConfiguration pClientEndpointConfiguration, TWcfCallback pCallbackInstance)
            : base (pClientEndpointConfiguration)
        {
            _CallbackObjectInstance = pCallbackInstance;
        }

        public WcfDuplexServiceClientChannelFactory(string pWcfConnectionId, System.ServiceModel.Channels.Binding pBinding, TWcfCallback pCallbackInstance, string pServiceMachine = "localhost")
            : base(pWcfConnectionId, pBinding, pServiceMachine)
        {
            _CallbackObjectInstance = pCallbackInstance;
        }
        public WcfDuplexServiceClientChannelFactory(string pWcfConnectionId, System.ServiceModel.Channels.Binding pBinding, TWcfCallback pCallbackInstance, int pServicePort, string pServiceMachine = "localhost")
            : base(pWcfConnectionId, pBinding, pServicePort, pServiceMachine)
        {
            _CallbackObjectInstance = pCallbackInstance;
        }
        public WcfDuplexServiceClientChannelFactory(string pWcfConnectionId, System.ServiceModel.Channels.Binding pBinding, TWcfCallback pCallbackInstance, EndpointIdentity pEndpointIdentity, string pServiceMachine = "localhost")
            : base(pWcfConnectionId, pBinding, pEndpointIdentity, pServiceMachine)
        {
            _CallbackObjectInstance = pCallbackInstance;
        }
        public WcfDuplexServiceClientChannelFactory(string pWcfConnectionId, System.ServiceModel.Channels.Binding pBinding, TWcfCallback pCallbackInstance, EndpointIdentity pEndpointIdentity, int pServicePort, string pServiceMachine = "localhost")
            : base(pWcfConnectionId, pBinding, pEndpointIdentity, pServicePort, pServiceMachine)
        {
            _CallbackObjectInstance = pCallbackInstance;
        }
        #endregion
        #region Events
        /// <summary>
        /// The custom accessors keep subscription lock-free: add and remove retry a
        /// compare-and-swap until no other thread has replaced the field in between.
        /// </summary>
        public event EventHandler OnDefaultChannelClosed
        {
            add
            {

                EventHandler handler = _ChannelInstanceClosed;
                EventHandler assumedHandler;

                // Example: thread A reads handler H while thread B stores H+X. A's CompareExchange
                // then returns H+X, which differs from H, so A loops and combines onto H+X instead
                // of dropping X.
                do
                {
                    assumedHandler = handler;
                    EventHandler newHandler = (EventHandler)Delegate.Combine(assumedHandler, value);
                    handler = Interlocked.CompareExchange(ref _ChannelInstanceClosed, newHandler, assumedHandler);
                }
                while (assumedHandler != handler);
            }
            remove
            {

                EventHandler handler = _ChannelInstanceClosed;
                EventHandler assumedHandler;

                do
                {
                    assumedHandler = handler;
                    EventHandler newHandler = (EventHandler)Delegate.Remove(assumedHandler, value);
                    handler = Interlocked.CompareExchange(ref _ChannelInstanceClosed, newHandler, assumedHandler);
                }
                while (assumedHandler != handler);
            }
        }
        /// <summary>
        /// Uses the same compare-and-swap pattern as OnDefaultChannelClosed, for faulted
        /// notifications.
        /// </summary>
        public event EventHandler OnDefaultChannelFaulted
        {
            add
            {

                EventHandler handler = _ChannelInstanceFaulted;
                EventHandler assumedHandler;

                do
                {
                    assumedHandler = handler;
                    EventHandler newHandler = (EventHandler)Delegate.Combine(assumedHandler, value);
                    handler = Interlocked.CompareExchange(ref _ChannelInstanceFaulted, newHandler, assumedHandler);
                }
                while (assumedHandler != handler);
            }
            remove
            {

                EventHandler handler = _ChannelInstanceFaulted;
                EventHandler assumedHandler;

                do
                {
                    assumedHandler = handler;
                    EventHandler newHandler = (EventHandler)Delegate.Remove(assumedHandler, value);
                    handler = Interlocked.CompareExchange(ref _ChannelInstanceFaulted, newHandler, assumedHandler);
                }
                while (assumedHandler != handler);
            }
        }
        #endregion
        #region Properties
        public TWcfCallback CallbackObjectInstance
        {
            get { return _CallbackObjectInstance; }
        }
        //
        // Summary:
        //     Gets the System.ServiceModel.ChannelFactory`1 used to produce channels.
        // Returns:
        //     The factory that produces channels of type TChannel.
        public override ChannelFactory<TWcfContract> ChannelFactory
        {
            get
            {
                // The factory is built on the first read and cached, and later reads return the
                // same instance. This field is separate from the base class's cached factory.
                if (_ChannelFactory == null)
                {
                    // When an identity is configured, the address carries it so the client can
                    // verify the service's identity. Otherwise a bare address is used.
                    if (EndpointIdentity != null)
                    {
                        _ChannelFactory = new DuplexChannelFactory<TWcfContract>(
                            this.CallbackObjectInstance,
                            UsedBinding, new EndpointAddress(EndpointUri, EndpointIdentity));
                    }
                    else
                    {
                        _ChannelFactory = new DuplexChannelFactory<TWcfContract>(
                        this.CallbackObjectInstance,
                        UsedBinding, new EndpointAddress(EndpointUri));
                    }

                }
                return _ChannelFactory;
            }
        }

        //
        // Summary:
        //     Returns the instanciated (singleton) default channel. The default channel is automatically reinstanciated when it is faulted or closed.
        public WcfClientChannel<TWcfContract> DefaultChannel
        {
            get
            {
                lock (_PadLock)
                {
                    // A missing channel, or one that is closed or faulted, is replaced. Example:
                    // after a fault the wrapper's IsFaulted is true and IsOpen returns false.
                    // Dispose then aborts the old proxy through CloseOrAbort, and a fresh channel
                    // is created.
                    if (_DefaultChannel == null || !_DefaultChannel.IsOpen)
                    {
                        if (_DefaultChannel != null)
                            _DefaultChannel.Dispose();

                        // The cast holds because the override above always builds a
                        // DuplexChannelFactory. Each new channel gets its own InstanceContext
                        // around the shared callback object.
                        TWcfContract channelInstance = ((DuplexChannelFactory<TWcfContract>)ChannelFactory).CreateChannel(new InstanceContext(this.CallbackObjectInstance));

                        ICommunicationObject communicationChannelObject = channelInstance as ICommunicationObject;
                        if (communicationChannelObject != null)
                        {
                            // The delegate current at this moment is attached. Handlers added or
                            // removed afterwards affect only channels created later.
                            if (_ChannelInstanceClosed != null)
                                communicationChannelObject.Closed += _ChannelInstanceClosed;
                            if (_ChannelInstanceFaulted != null)
                                communicationChannelObject.Faulted += _ChannelInstanceFaulted;
                        }

                        // The wrapper subscribes its own handlers as well, so its IsOpen reflects
                        // later closes and faults of this proxy.
                        _DefaultChannel = new WcfClientChannel<TWcfContract>(channelInstance);
                    }
                    return _DefaultChannel;
                }
            }
        }
        #endregion
    }
}

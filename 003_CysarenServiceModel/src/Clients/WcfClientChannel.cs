/*
 * Wraps a contract proxy and tracks whether its underlying WCF communication object has closed or
 * faulted. The constructor subscribes to that object's Closed and Faulted events. The handlers set
 * the IsClosed and IsFaulted flags and forward the event, with this wrapper as sender, to whatever
 * delegate is stored in OnChannelClosed or OnChannelFaulted. IsOpen combines both flags with the
 * live CommunicationState, and CloseOrAbort uses the flags to choose between Close and Abort.
 * Dispose runs CloseOrAbort, so a using block shuts the proxy down.
 */
using System;
using System.ServiceModel;

namespace Cysaren.ServiceModel.Clients
{
    public class WcfClientChannel<TWcfContract> : IDisposable
    {
        /// <summary>
        /// Null when the proxy does not implement ICommunicationObject. In that case no events are
        /// hooked, and Close, Abort and CloseOrAbort do nothing.
        /// </summary>
        readonly ICommunicationObject _ChannelInstance = null;
        bool mDisposed = false;
        bool mIsFaulted = false , mIsClosed = false;
        TWcfContract _ContractInstance;
        EventHandler _ChannelClosed, _ChannelFaulted;
        public WcfClientChannel(TWcfContract pChannel)
        {
            _ContractInstance = pChannel;
            _ChannelInstance = pChannel as ICommunicationObject;
            if (_ChannelInstance != null)
            {
                _ChannelInstance.Closed += _ChannelInstance_Closed;
                _ChannelInstance.Faulted += _ChannelInstance_Faulted;
            }
        }
        #region Properties
        public bool IsFaulted
        {
            get { return mIsFaulted; }
            private set { mIsFaulted = value; }
        }
        public bool IsClosed
        {
            get { return mIsClosed; }
            private set { mIsClosed = value; }
        }
        public bool IsOpen
        {
            get
            {
                // The live state is read only while neither flag is set, so a channel that has
                // already raised Faulted or Closed counts as not open without asking WCF again.
                return !IsFaulted && !IsClosed? _ChannelInstance.State == CommunicationState.Opened : false;
            }
        }
        public TWcfContract ContractInstance
        {
            get { return _ContractInstance; }
            private set { _ContractInstance = value; }
        }
        /// <summary>
        /// This is a plain delegate property, not an event. Assigning to it replaces any earlier
        /// handler.
        /// </summary>
        public EventHandler OnChannelClosed
        {
            get { return _ChannelClosed; }
            set { _ChannelClosed = value; }
        }
        public EventHandler OnChannelFaulted
        {
            get { return _ChannelFaulted; }
            set { _ChannelFaulted = value; }
        }
        #endregion
        #region Public methods
        //
        // Summary:
        //     Causes a communication object to transition from its current state into the
        //     System.ServiceModel.CommunicationState.Closed state.
        public void Close()
        {
            if(_ChannelInstance != null)
            _ChannelInstance.Close();
        }
        //
        // Summary:
        //     Forces a communication object to transition from any state into the System.ServiceModel.CommunicationState.Closed
        //     state. This state is terminal.
        public void Abort()
        {
            if (_ChannelInstance != null)
                _ChannelInstance.Abort();
        }
        /// <summary>
        /// Versucht das WCF-Objekt zu schließen. Falls das geöffnete Channelobjekt eine See-Exception wirft,
        /// wird das Objekt abgebrochen (abort)
        /// </summary>
        public void CloseOrAbort()
        {
            if (null != _ChannelInstance)
            {
                if (!IsClosed)
                {
                    // IsClosed is set before the attempt, so a second call or a later Dispose
                    // skips the block even when Close threw.
                    IsClosed = true;

                    try
                    {
                        // A faulted channel cannot be closed gracefully, so it goes straight to
                        // Abort.
                        if (!IsFaulted)
                        {
                            _ChannelInstance.Close();
                        }
                        else
                        {
                            _ChannelInstance.Abort();
                        }
                    }
                    catch (CommunicationException)
                    {
                        // Communication and timeout failures during Close are absorbed after
                        // aborting, so the caller gets no exception for them.
                        _ChannelInstance.Abort();
                    }
                    catch (TimeoutException)
                    {
                        _ChannelInstance.Abort();
                    }
                    catch (Exception)
                    {
                        // Any other exception still aborts the channel before it is rethrown, so
                        // the proxy is released before the caller sees the error.
                        _ChannelInstance.Abort();
                        throw;
                    }
                }
            }
        }
  


        #region IDisposable Member
        protected virtual void Dispose(bool pDisposeManaged)
        {
            // The mDisposed guard makes repeated Dispose calls do nothing after the first.
            if (!this.mDisposed)
            {
                if (pDisposeManaged)
                {
                    if (!IsClosed)
                    {
                        CloseOrAbort();
                    }
                }

                this.mDisposed = true;
            }
        }
        #endregion

        public void Dispose()
        {
            // Dieser Code wird hinzugefügt, um das Dispose-Muster richtig zu implementieren.
            Dispose(true);
            GC.SuppressFinalize(this);

        }
        #endregion
        #region Private methods
        void _ChannelInstance_Faulted(object sender, EventArgs e)
        {
            IsFaulted = true;
            // The delegate is copied to a local before the null check, so a handler cleared
            // between the check and the call cannot cause a null invocation.
            EventHandler temp = OnChannelFaulted;

            if (temp != null)
                temp(this, e);
        }
        void _ChannelInstance_Closed(object sender, EventArgs e)
        {
            IsClosed = true; EventHandler temp = OnChannelClosed;

            if (temp != null)
                temp(this, e);
        }
        #endregion

    }
}

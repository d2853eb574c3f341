using System;
using System.ServiceModel;
using RemediationServiceContractLib;

namespace RemediationProxyLib
{
    /// <summary>
    /// Holds one lazily created duplex channel from the shared factory and recreates it after
    /// Close, so a faulted link can be replaced on the next access.
    /// </summary>
    internal class ChannelWrapper
    {
        private object lock_ = new object();

        public ChannelWrapper(FactoryWrapper factory)
        {
            factory_  = factory;
        }

        public void Open()
        {
            ((IContextChannel)RemediationChannel).Open();
        }

        /// <summary>
        /// Faulted channels must be aborted, because Close on them throws. A failed Close or
        /// Dispose also falls back to Abort. Afterwards channel_ is null, so the next
        /// RemediationChannel access builds a fresh channel.
        /// </summary>
        public void Close()
        {
            lock (lock_)
            {
                if (channel_ != null)
                {
                    if (channel_.State == CommunicationState.Faulted)
                    {
                        channel_.Abort();
                    }
                    else
                    {
                        try
                        {
                            if (channel_.State == CommunicationState.Opened)
                            {
                                channel_.Close();    
                            }
                            ((IDisposable)channel_).Dispose();
                        }
                        catch
                        {
                            channel_.Abort();
                        }
                    }
                    channel_ = null;    
                }
            }
            
        }

        public CommunicationState State
        {
            get { return ((IContextChannel)RemediationChannel).State; }
        }

        public event EventHandler Closed;

        public event EventHandler Opened;

        /// <summary>
        /// Creates the channel on first use and after every Close. Handlers are attached under the
        /// same lock, so no state change goes unobserved.
        /// </summary>
        public IRemediationService RemediationChannel
        {
            get
            {
                lock (lock_)
                {
                    if (channel_ == null)
                    {
                        channel_ = (IContextChannel)factory_.CreateChannel();
                        SetCahnnelStateChangedEvent(ref channel_);    
                    }

                    return (IRemediationService)channel_;
                }
            }
        }

        private void SetCahnnelStateChangedEvent(ref IContextChannel channel)
        {
            lock (lock_)
            {
                if (channel != null)
                {
                    EventHandler handler = OnStateChangedEvent;
                    channel.Faulted += handler;
                    channel.Opened += handler;
                    channel.Opening += handler;
                    channel.Closing += handler;
                    channel.Closed += handler;
                }    
            }
        }

        /// <summary>
        /// Runs under lock_ while Close takes it again on the same thread; this works because C#
        /// locks are reentrant. The Opened and Closed events are raised while the lock is held.
        /// </summary>
        void OnStateChangedEvent(object sender, EventArgs e)
        {
            lock (lock_)
            {
                if (channel_ == null)
                {
                    return;
                }

                switch (channel_.State)
                {
                    // A fault closes and drops the channel, so the next access makes a new one.
                    case CommunicationState.Faulted:
                        Close();
                        break;

                    case CommunicationState.Opened:
                        EventHandler openedEvent = Opened;
                        if (openedEvent != null)
                        {
                            openedEvent(this, EventArgs.Empty);
                        }
                        break;

                    case CommunicationState.Closed:
                        EventHandler closedEvent = Closed;
                        if (closedEvent != null)
                        {
                            closedEvent(this, EventArgs.Empty);
                        }
                        break;
                }
            }
        }

        private IContextChannel channel_;
        private FactoryWrapper factory_;
    }
}

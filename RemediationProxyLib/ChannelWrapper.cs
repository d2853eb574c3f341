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
            // Mono's duplex channel ignores its close timeout: there the close is given that long,
            // then the channel is aborted. It runs outside the lock, which its events take.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                IContextChannel closing;
                lock (lock_)
                    closing = channel_;
                if (closing == null)
                    return;
                if (!System.Threading.Tasks.Task.Run(() => { try { closing.Close(); } catch { closing.Abort(); } }).Wait(FactoryWrapper.CloseTimeout))
                    closing.Abort();
                lock (lock_)
                    if (channel_ == closing)
                        channel_ = null;
                return;
            }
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

        /// <summary>
        /// Under Mono a duplex channel connects when it is created, so with the service down its
        /// creation throws; the channel counts as closed then, as an unopened one on Windows does.
        /// </summary>
        public CommunicationState State
        {
            get
            {
                try { return GetChannel(false).State; }
                catch (System.Net.Sockets.SocketException) { return CommunicationState.Closed; }
            }
        }

        public event EventHandler Closed;

        public event EventHandler Opened;

        /// <summary>
        /// Creates the channel on first use and after every Close. Handlers are attached under the
        /// same lock, so no state change goes unobserved.
        /// </summary>
        public IRemediationService RemediationChannel
        {
            get { return (IRemediationService)GetChannel(true); }
        }

        private IContextChannel GetChannel(bool forCall)
        {
            lock (lock_)
            {
                if (channel_ != null && channelGeneration_ != generation_)
                {
                    channel_.Abort();
                    channel_ = null;
                }
                if (channel_ == null)
                {
                    channelGeneration_ = generation_;
                    channel_ = (IContextChannel)factory_.CreateChannel();
                    SetCahnnelStateChangedEvent(ref channel_);    
                }
                // Mono's channel opens on its first call but not for a second call made
                // meanwhile, which then fails ("not at created state") and a one-way request
                // is lost: there a call opens it here, under the lock.
                if (forCall && Environment.OSVersion.Platform != PlatformID.Win32NT && channel_.State == CommunicationState.Created)
                    channel_.Open();

                return channel_;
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

        /// <summary>
        /// Under Mono the channels of a service that has gone stay open and raise no event: once
        /// the reconnect loop finds it gone, each channel made before is dropped on its next use,
        /// as its fault drops it on Windows.
        /// </summary>
        internal static void ServiceHasGone()
        {
            System.Threading.Interlocked.Increment(ref generation_);
        }

        private static int generation_;
        private int channelGeneration_;
        private IContextChannel channel_;
        private FactoryWrapper factory_;
    }
}

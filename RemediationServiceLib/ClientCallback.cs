using EPNetUtils.Helper.Log;
using RemediationCommon.Entities;
using RemediationServiceContractLib;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Telemetry;
using RemediationCommon.Misc;

namespace RemediationServiceLib
{
	public static partial class ClientCallback
	{
		private static readonly Type source = typeof(ClientCallback);

		//WARNING: Reentrant Synchronization Hazards:
		//>>>>>>>> http://msdn.microsoft.com/en-us/magazine/cc163467.aspx
		private delegate void NotifyClientDel(RequestInfo requestInfo);

		private static event NotifyClientDel NotifyClient;
		private static HashSet<IRemediationClientCallback> clientChannels = new HashSet<IRemediationClientCallback>(); //CAUTION: doesn't support thread safe, should be lock with 'clientChannels'

		/// <summary>
		/// Reads OperationContext.Current, so this works only inside a WCF operation. When it is
		/// called from Notify outside one, it throws and Notify logs the error.
		/// </summary>
		public static void RegisterClient()
		{
			if (Engine.Engine.Instance.IsShutdown())
			{
				CallbackLogManager.Instance.Debug(source, "Should register a client, but the service is down. Ignore.");
				return;
			}

			lock (clientChannels)
			{
				var clientChannel = OperationContext.Current.GetCallbackChannel<IRemediationClientCallback>();
				// The HashSet keeps the same channel from being subscribed twice.
				if (clientChannels.Add(clientChannel))
				{
					NotifyClient += clientChannel.Notify;

					((IContextChannel)clientChannel).Closing += UnregisterClient;
					((IContextChannel)clientChannel).Closed += UnregisterClient;
					((IContextChannel)clientChannel).Faulted += UnregisterClient;
					CallbackLogManager.Instance.Debug(source, "Register a client. Now " + (NotifyClient == null ? 0 : NotifyClient.GetInvocationList().Length) + " registered clients.");

				}
			}
		}

		public static void Notify(RequestInfo requestInfo)
		{
			if (Engine.Engine.Instance.IsShutdown())
			{
				CallbackLogManager.Instance.Debug(source, "Should notify, but the service is down. Ignore.");
				return;
			}

			// Double-checked under the lock. The lock is reentrant, so RegisterClient can take it
			// again on the same thread.
			if (NotifyClient == null || NotifyClient.GetInvocationList().Length == 0) 
			{
				lock (clientChannels)
				{
					if (NotifyClient == null || NotifyClient.GetInvocationList().Length == 0)
					{
						CallbackLogManager.Instance.Warn(source, "Should notify, but there is no one. Trying to register a client..");
						try
						{
							RegisterClient();
						}
						catch(Exception ex)
						{
							CallbackLogManager.Instance.Error(source, "Failed to register a client", ex, TelemetryStability.ServiceStartFailure);
						}
					}
				} 
			}

			lock (clientChannels)
			{
				if (NotifyClient != null)
				{
					CallbackLogManager.Instance.Debug(source, "Notify to " + (NotifyClient == null ? 0 : NotifyClient.GetInvocationList().Length) + " registered clients.");

					CallbackLogManager.Instance.DebugFormat(source, "Notification: [{0}] (of {1}) - {2} {3}", requestInfo.RequestId, requestInfo.ClientId, requestInfo.Status, requestInfo.Status == RequestStatus.InProgress ? requestInfo.Value.ToString() : requestInfo.ErrorMessage);
					try
					{
						// On Windows the multicast call stops at the first client that throws, and
						// later clients miss this notification. It runs under the lock, so
						// registration waits until delivery ends.
						if (Environment.OSVersion.Platform != PlatformID.Win32NT)
							NotifyEachClient(requestInfo);
						else
							NotifyClient(requestInfo);
					}
					catch(Exception ex)
					{
						CallbackLogManager.Instance.Error(source, "Failed to notify clients", ex, TelemetryStability.ServiceStartFailure);
					}
				}
			}

		}

		/// <summary>
		/// Under Mono the channel of a client that has gone raises none of Closing, Closed or
		/// Faulted: the call that fails at it unregisters it, as Faulted does on Windows, and the
		/// other clients still get the notification.
		/// </summary>
		private static void NotifyEachClient(RequestInfo requestInfo)
		{
			foreach (NotifyClientDel notify in NotifyClient.GetInvocationList())
			{
				try
				{
					notify(requestInfo);
				}
				catch (Exception ex) when (ex is CommunicationException || ex is ObjectDisposedException || ex is TimeoutException)
				{
					CallbackLogManager.Instance.Warn(source, "A client has gone: " + ex.Message);
					UnregisterClient(notify.Target, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// A client's channel is closing, closed or faulted: it gets no more notifications.
		/// </summary>
		private static void UnregisterClient(object sender, EventArgs e)
		{
			var clientChannel = sender as IRemediationClientCallback;
			if (clientChannel == null)
				return;
			lock (clientChannels)
			{
				if (clientChannels.Remove(clientChannel))
				{
					NotifyClient -= clientChannel.Notify;
					((IContextChannel)clientChannel).Closing -= UnregisterClient;
					((IContextChannel)clientChannel).Closed -= UnregisterClient;
					((IContextChannel)clientChannel).Faulted -= UnregisterClient;
					CallbackLogManager.Instance.Debug(source, "Unregister a client. Now " + (NotifyClient == null ? 0 : NotifyClient.GetInvocationList().Length) + " registered clients.");
				}
			}
		}

		internal static void UnregisterAll()
		{
			lock (clientChannels)
			{
				clientChannels.Clear();
				// The channel event handlers are not detached here.
				NotifyClient = null;
			}
			CallbackLogManager.Instance.Debug(source, "Unregister all clients");
		}
	}
}

/*
 * Builds a fixed set of messaging clients when constructed, together with worker objects for each
 * client (publisher threads, cache-request threads and queue-browser threads). It sends each
 * command either to one client, chosen by its position in the client list, or to every client when
 * the index is ALL_CLIENTS_INDEX. Start calls for the three kinds of worker follow the same
 * pattern. A start refuses to run while the workers are active or while a stop flag is set,
 * launches a new thread per worker, polls every 100 ms for up to three minutes, and then sets the
 * stop flag. Each stop clears that flag and signals the workers. Statistics are summed or merged
 * across clients or threads, and Dispose stops the workers, disconnects, then disposes the clients
 * and after them the contexts.
 */
using System;
using System.Text;
using BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Config;
using System.Collections.Generic;
using BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Utils;
using System.Threading;
using static BrarariaSystems.Solclient.Messaging.EndpointProperties;

namespace BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Core
{
   public class PerfClientCollection : IDisposable
   {
      #region Member Variables
      /// <summary>
      /// Holds a single shared context when WantContextPerClient is false, otherwise one context
      /// per client in creation order; every entry is disposed after all clients.
      /// </summary>
      private List<IContext> m_contextList;
      /// <summary>
      /// Clients in creation order; every clientIndex parameter in this class is a position in this
      /// list, so index 0 is the client built with id 1.
      /// </summary>
      private List<CscsmpClient> m_clientList;
      /// <summary>
      /// Flat list holding NumPubsPerClient entries per client, grouped by client in client order;
      /// with 3 clients and 2 pubs each, client 1 owns positions 2 and 3.
      /// </summary>
      private List<PubThread> m_pubThreadsList;
      /// <summary>
      /// One cache thread per client, at the same position as its client in m_clientList.
      /// </summary>
      private List<CacheThread> m_cacheThreadsList;
      /// <summary>
      /// One browser thread per client, at the same position as its client in m_clientList.
      /// </summary>
      private List<QueueBrowserThread> m_browserThreadsList;
      private ClientProperties m_clientProps;
      /// <summary>
      /// Supplies the latency bucket count, granularity and warmup for every client's PerfStats and
      /// for the aggregate built by GetRxStats.
      /// </summary>
      private StatsProperties m_rxStatsProps;

      /// <summary>
      /// Sentinel meaning every client. Methods taking clientIndex test for it first; any other
      /// value is used directly as a list position, and where no explicit range check exists an
      /// out-of-range value raises ArgumentOutOfRangeException from the List indexer.
      /// </summary>
      public static readonly int ALL_CLIENTS_INDEX = -1;
      public static readonly int MAX_PUB_WIN_SIZE = 50;

      private static PubSubLog.Logger logger = PubSubLog.LogManager.GetCurrentClassLogger();
      /// <summary>
      /// Set only after a start call returns normally and cleared only by the matching stop call;
      /// while set, the start method throws even if every thread has finished, so a stop call is
      /// needed between runs.
      /// </summary>
      bool m_stopPubRequired;
      bool m_stopCacheRequired;
      bool m_stopBrowseRequired;

      #endregion

      #region Constructors
      /// <summary>
      /// Creates contexts, clients and worker objects but connects nothing. For example, NumClients
      /// 2, NumPubsPerClient 3 and no per-client context give 1 context, 2 clients, 6 pub threads,
      /// 2 cache threads and 2 browser threads.
      /// </summary>
      public PerfClientCollection(ClientProperties clientProps, StatsProperties statsProps)
      {
         m_clientList = new List<CscsmpClient>();
         m_pubThreadsList = new List<PubThread>();
         m_cacheThreadsList = new List<CacheThread>();
         m_browserThreadsList = new List<QueueBrowserThread>();
         m_contextList = new List<IContext>();

         m_clientProps = clientProps;
         m_rxStatsProps = statsProps;

         // In shared mode this is set once before the loop; in per-client mode it is replaced on
         // each iteration, so each client is built with the context created just before it.
         IContext context = null;

         // Create context
         if (!m_clientProps.WantContextPerClient)
         {
            context = ContextFactory.Instance.CreateContext(new ContextProperties(), null);
            m_contextList.Add(context);
         }

         for (int i = 0; i < m_clientProps.NumClients; i++)
         {
            if (m_clientProps.WantContextPerClient)
            {
               context = ContextFactory.Instance.CreateContext(new ContextProperties(), null);
               m_contextList.Add(context);
            }

            // Client ids start at 1 (i + 1) while list positions start at 0, and the client's
            // PerfStats is named with the id string generated for that same number.
            CscsmpClient newClient = new CscsmpClient(i + 1, m_clientProps,
            new
               PerfStats(m_clientProps.GenerateClientIdStr(i + 1),
               m_rxStatsProps.LatencyNumBuckets,
               m_rxStatsProps.LatencyGranularity,
               m_rxStatsProps.LatencyWarmupInSec,
               HighResolutionCounter.Frequency),
               statsProps,
               context);

            m_clientList.Add(newClient);

            // Add spawn a pub thread per pub per client
            for (int j = 0; j < m_clientProps.NumPubsPerClient; j++)
            {
               // j numbers the publisher within its client, starting at 0; appending in this order
               // keeps the grouped layout that ResetStats relies on.
               m_pubThreadsList.Add(new PubThread(newClient, j));
            }

            // Add spawn a cache thread per client
            m_cacheThreadsList.Add(new CacheThread(newClient));
            // Added in the same iteration as the cache thread, so both lists stay aligned with
            // m_clientList.
            m_browserThreadsList.Add(new QueueBrowserThread(newClient));
         }
      }

      #endregion

      #region Destructor
      // Implement IDisposable.
      // Do not make this method virtual.
      // A derived class should not be able to override this method.
      public void Dispose()
      {
         Dispose(true);
         // This object will be cleaned up by the Dispose method.
         // Therefore, you should call GC.SupressFinalize to
         // take this object off the finalization queue
         // and prevent finalization code for this object
         // from executing a second time.
         GC.SuppressFinalize(this);
      }

      // Dispose(bool disposing) executes in two distinct scenarios.
      // If disposing equals true, the method has been called directly
      // or indirectly by a user's code. Managed and unmanaged resources
      // can be disposed.
      // If disposing equals false, the method has been called by the
      // runtime from inside the finalizer and you should not reference
      // other objects. Only unmanaged resources can be disposed.
      private void Dispose(bool disposing)
      {
         // The three stops run in the order browsing, cache, publishing, followed by Disconnect;
         // because they share one try block, an exception in any of them skips the remaining steps
         // in the block.
         try
         {
            // Worker threads are stopped before the clients disconnect, and clients are disposed
            // before the contexts they were created with. An exception while stopping or
            // disconnecting is only logged and the clients and contexts are still disposed, so
            // Dispose does not throw.
            StopQueueBrowsing();
            StopCacheRequesting();
            StopPublishing();
            Disconnect();
         }
         catch (Exception ex)
         {
            logger.Error(ex, "Exception in destroy:");
         }

         try
         {
            // Client and context disposal share one try block, so an exception from one client
            // skips the clients after it and every context.
            foreach (CscsmpClient client in m_clientList)
            {
               client.Dispose();
            }

            // Contexts are disposed only after every client, because each client was created with
            // one of them.
            foreach (IContext context in m_contextList)
            {
               context.Dispose();
            }
         }
         catch (Exception ex)
         {
            logger.Error(ex, "Exception in destroy:");
         }
      }

      //Destructor
      ~PerfClientCollection()
      {
         // Do not re-create Dispose clean-up code here.
         Dispose(false);
      }
      #endregion

      #region Public Methods

      // Connect all clients synchronously.  
      public void Connect()
      {
         // Returns early only when every client already reports connected; otherwise Connect is
         // called on every client, including any that are already up.
         logger.Debug("PerfClientCollection: Connecting data channels");
         if (IsConnected())
         {
            if (logger.IsDebugEnabled)
            {
               logger.Debug("PerfClientCollection: Already connected.  Returning");
            }
            return;
         }

         foreach (CscsmpClient client in m_clientList)
         {
            client.Connect(); 
         }

         // 1800 polls of 100 ms give 180 seconds. The throw below tests only whether the counter
         // reached zero, so it fires after the last sleep without another connection check.
         int timeout = 1800; //100ms x 1800 = 3m

         while (!IsConnected() && timeout != 0)
         {
            Thread.Sleep(100);
            timeout--;
         }

         if (timeout == 0)
         {
            throw new ApplicationException("Clients did not startup within 3 min.");
         }
         try
         {
            // Capabilities are read from the first client only. Any exception here, such as a
            // missing key or an empty client list, is caught and logged at Info, so Connect still
            // completes.
            Dictionary<string, string> _dictionary = m_clientList[0].GetRtrCapabilities();
            StringBuilder _log = new StringBuilder();
            _log.AppendFormat("(PFG={0}, SFG={1}, TEMP={2}, JNDI={3}, Z={4}, XPE={5})",
             _dictionary[CapabilityType.PUB_GUARANTEED.ToString()],
             _dictionary[CapabilityType.SUB_FLOW_GUARANTEED.ToString()],
             _dictionary[CapabilityType.TEMP_ENDPOINT.ToString()],
             _dictionary[CapabilityType.JNDI.ToString()],
             _dictionary[CapabilityType.COMPRESSION.ToString()], 
             _dictionary[CapabilityType.SUPPORTS_XPE_SUBSCRIPTIONS.ToString()]);
            // Logged at Warn level, so it appears whenever warnings are enabled.
            if(logger.IsWarnEnabled)
            {
               logger.Warn("Router capabilities: " + _log.ToString());
            }
         }
         catch (Exception e)
         {
            logger.Info("Router capabilities: Unavailable due to: " + e.ToString());
         }

         if (logger.IsDebugEnabled)
         {
            logger.Debug("PerfClientCollection: Clients connected ok");
         }
      }

      // Disconnect clients after this call
      public void Disconnect()
      {
         // IsConnected is false as soon as any single client is down, so a set with only some
         // clients connected returns here and none of them is disconnected.
         if (!IsConnected())
         {
            if (logger.IsDebugEnabled)
            {
               logger.Debug("PerfClientCollection: Clients already stopped. Returning");
            }
            return;
         }
         if (logger.IsDebugEnabled)
         {
            logger.Debug("PerfClientCollection: Disconnecting clients");
         }

         foreach (CscsmpClient client in m_clientList)
         {
            client.Disconnect();
         }

         // 100 polls of 100 ms give 10 seconds. The loop ends as soon as at least one client
         // reports disconnected, not when all of them do.
         int timeout = 100; //100ms x 100 = 10 seconds
         while (IsConnected() && timeout != 0)
         {
            Thread.Sleep(100);
            timeout--;
         }

         if (timeout == 0)
         {
            throw new ApplicationException("Clients did not disconnect in time.");
         }
         if (logger.IsDebugEnabled)
         {
            logger.Debug("PerfClientCollection: Clients disconnected ok.");
         }
      }

      /// <summary>
      /// True only when every client reports connected; an empty client list gives true.
      /// </summary>
      public bool IsConnected()
      {
         bool isConnected = true;
         foreach (CscsmpClient client in m_clientList)
         {
            if (!client.IsConnected)
            {
               isConnected = false;
               break;
            }
         }

         return isConnected;
      }

      // Start data Flows
      public void StartData()
      {
         if (logger.IsDebugEnabled)
         {
            logger.Debug("PerfClientCollection: Starting data flows.");
         }

         // The first client that throws ends the loop, so clients before it stay started and the
         // error is wrapped for the caller.
         try
         {
            foreach (CscsmpClient client in m_clientList)
            {
               client.StartData();
            }
         }
         catch (Exception ex)
         {
            throw new ApplicationException("Exception while starting data on clients", ex);
         }
         if (logger.IsDebugEnabled)
         {
            logger.Debug("PerfClientCollection: Clients started ok");
         }
      }

      public void StopData()
      {

         if (logger.IsDebugEnabled)
         {
            logger.Debug("PerfClientCollection: stopping data on clients");
         }

         try
         {
            // The first client that throws ends the loop, so clients after it are not stopped.
            foreach (CscsmpClient client in m_clientList)
            {
               client.StopData();
            }

         }
         catch (Exception ex)
         {
            throw new ApplicationException("Exception while stopping data on clients", ex);
         }
         if (logger.IsDebugEnabled)
         {
            logger.Debug("PerfClientCollection: Clients stopped ok.");
         }
      }

      public string GetChannelState()
      {
         // Starts at Connected. Connecting or Reconnecting replaces the running value, so the last
         // such client wins; Down replaces it and ends the scan; other states leave it alone. For
         // example, [Connected, Reconnecting, Connecting] gives "connecting", [Reconnecting, Down]
         // gives "down", and an empty list gives "connected".
         CscsmpClient.ClientStateType aggClientState = CscsmpClient.ClientStateType.Connected;

         foreach (CscsmpClient client in m_clientList)
         {
            CscsmpClient.ClientStateType clientState = client.ClientState;
            if (clientState == CscsmpClient.ClientStateType.Connecting || clientState == CscsmpClient.ClientStateType.Reconnecting)
            {
               // A connecting or reconnecting client takes precedence over connected ones
               if (clientState != CscsmpClient.ClientStateType.Down)
               {
                  aggClientState = clientState;
               }
            }
            else
            {
               // A client that is down overrides all other states
               if (clientState == CscsmpClient.ClientStateType.Down)
               {
                  aggClientState = clientState;
                  break;
               }
            }
         }

         // Returns the enum name in lower case, for example "reconnecting".
         return aggClientState.ToString().ToLower();
      }

      // Opens a transacted session on a client.  
      // TransactionSize and rollback interval defaults are set to maxValue by default.
      // The idle timeout is also set to 0 by default - resulting in no timeout.
      public string OpenTransactedSession(int clientIndex, long transactionSize, int rollbackInterval, int transactionIdleTime)
      {
         // The connection check comes before the index check, so while any client is down this
         // returns an empty string even for an invalid index.
         if (!IsConnected())
         {
            logger.Info("Called OpenTransactedSession, clients are not connected.  Returning.");
            return "";
         }

         if (clientIndex >= 0 && clientIndex < m_clientList.Count)
         {
            return m_clientList[clientIndex].OpenTransactedSession(transactionSize, rollbackInterval, transactionIdleTime);
         }
         else
         {
            StringBuilder strBuilder = new StringBuilder();
            strBuilder.Append("PerfClientCollection: Client Index out of range.  Range (0-");
            strBuilder.Append(m_clientList.Count);
            strBuilder.Append("), Index used: ");
            strBuilder.Append(clientIndex);
            throw new ApplicationException(strBuilder.ToString());
         }
      }

      /// <summary>
      /// Unlike OpenTransactedSession, this does not check the connection before passing the call
      /// on.
      /// </summary>
      public void CloseTransactedSession(string sessionName, int clientIndex)
      {
         if (clientIndex >= 0 && clientIndex < m_clientList.Count)
         {
            m_clientList[clientIndex].CloseTransactedSession(sessionName);
         }
         else
         {
            StringBuilder strBuilder = new StringBuilder();
            strBuilder.Append("PerfClientCollection: Client Index out of range.  Range (0-");
            strBuilder.Append(m_clientList.Count);
            strBuilder.Append("), Index used: ");
            strBuilder.Append(clientIndex);
            throw new ApplicationException(strBuilder.ToString());
         }
      }

      public void CloseAllTransactedSessions()
      {
         CloseAllTransactedSessions(ALL_CLIENTS_INDEX);
      }

      /// <summary>
      /// Passes the call to every client for -1; for any other value there is no range check, so an
      /// invalid index raises ArgumentOutOfRangeException.
      /// </summary>
      public void CloseAllTransactedSessions(int clientIndex)
      {
         if (clientIndex == ALL_CLIENTS_INDEX)
         {
            foreach (CscsmpClient client in m_clientList)
            {
               client.CloseAllTransactedSessions();
            }
         }
         else
         {
            m_clientList[clientIndex].CloseAllTransactedSessions();
         }
      }

      /// <summary>
      /// Passes wantRollback through to the chosen client, which decides between commit and
      /// rollback.
      /// </summary>
      public void CommitTransaction(string sessionName, bool wantRollback, int clientIndex)
      {
         if (clientIndex >= 0 && clientIndex < m_clientList.Count)
         {
            m_clientList[clientIndex].CommitTransaction(sessionName, wantRollback);
         }
         else
         {
            StringBuilder strBuilder = new StringBuilder();
            strBuilder.Append("PerfClientCollection: Client Index out of range.  Range (0-");
            strBuilder.Append(m_clientList.Count);
            strBuilder.Append("), Index used: ");
            strBuilder.Append(clientIndex);
            throw new ApplicationException(strBuilder.ToString());
         }
      }

      // Subscribe or unsubscribe to a topic from all clients
      public void SubscriptionUpdate(List<string> xpeList,
                                     bool isAdding,
                                     string clientName,
                                     DataTypes.SubscriptionType subscriptionType)
      {
         SubscriptionUpdate(xpeList, isAdding, clientName, subscriptionType, ALL_CLIENTS_INDEX);
      }

      public void SubscriptionUpdate(List<string> xpeList,
                                     bool isAdding,
                                     string clientName,
                                     DataTypes.SubscriptionType subscriptionType,
                                     int clientIndex)
      {
         // For -1, every client receives the same list instance, in list order.
         if (clientIndex == ALL_CLIENTS_INDEX)
         {
            foreach (CscsmpClient client in m_clientList)
            {
               client.SubscriptionUpdate(xpeList, isAdding, clientName, subscriptionType);
            }
         }
         else
         {
            m_clientList[clientIndex].SubscriptionUpdate(xpeList, isAdding, clientName, subscriptionType);
         }
      }

      // Subscribe or unsubscribe to a topic from all clients
      public void TopicUpdate(List<string> dteList,
                              List<string> topicList,
                              List<string> selectorList,
                              bool isAdding,
                              bool unsubscribe,
                              bool noLocal,
                              bool wantActiveFlowIndication,
                              string transactedSessionName,
                              int flowReconnectAttempts,
                              int flowReconnectIntervalInMsecs,
                              bool wantReplay,
                              string wantReplayFromDate,
                              string wantReplayFromMsgId,
                              List<string> settlementPatterns,
                              List<string> requiredSettlements)
      {
         TopicUpdate(dteList, topicList, selectorList, isAdding, unsubscribe, noLocal, wantActiveFlowIndication, transactedSessionName, flowReconnectAttempts, flowReconnectIntervalInMsecs, wantReplay, wantReplayFromDate, wantReplayFromMsgId, settlementPatterns, requiredSettlements, ALL_CLIENTS_INDEX);
      }
      public void TopicUpdate(List<string> dteList,
                              List<string> topicList,
                              List<string> selectorList,
                              bool isAdding,
                              bool unsubscribe,
                              bool noLocal,
                              bool wantActiveFlowIndication,
                              string transactedSessionName,
                              int flowReconnectAttempts,
                              int flowReconnectIntervalInMsecs,
                              bool wantReplay,
                              string wantReplayFromDate,
                              string wantReplayFromMsgId,
                              List<string> settlementPatterns,
                              List<string> requiredSettlements,
                              int clientIndex)
      {
         // For -1, every client receives the same argument objects, in list order; a client that
         // throws stops the loop for the clients after it.
         if (clientIndex == ALL_CLIENTS_INDEX)
         {
            foreach (CscsmpClient client in m_clientList)
            {
               client.TopicUpdate(dteList, topicList, selectorList, isAdding, unsubscribe, noLocal, wantActiveFlowIndication, transactedSessionName, flowReconnectAttempts, flowReconnectIntervalInMsecs, wantReplay, wantReplayFromDate, wantReplayFromMsgId, settlementPatterns, requiredSettlements);
            }
         }
         else
         {
            m_clientList[clientIndex].TopicUpdate(dteList, topicList, selectorList, isAdding, unsubscribe, noLocal, wantActiveFlowIndication, transactedSessionName, flowReconnectAttempts, flowReconnectIntervalInMsecs, wantReplay, wantReplayFromDate, wantReplayFromMsgId, settlementPatterns, requiredSettlements);
         }
      }

      // Subscribe or unsubscribe to a queue from all clients
      public void QueueUpdate(List<string> queueList,
                              List<string> selectorList,
                              bool isAdding,
                              bool noLocal,
                              bool wantActiveFlowIndication,
                              string transactedSessionName,
                              int flowReconnectAttempts,
                              int flowReconnectIntervalInMsecs,
                              bool wantReplay,
                              string wantReplayFromDate,
                              string wantReplayFromMsgId,
                              List<string> settlementPatterns,
                              List<string> requiredSettlements)
      {
         QueueUpdate(queueList, selectorList, isAdding, noLocal, wantActiveFlowIndication, transactedSessionName, flowReconnectAttempts, flowReconnectIntervalInMsecs, wantReplay, wantReplayFromDate, wantReplayFromMsgId, settlementPatterns, requiredSettlements, ALL_CLIENTS_INDEX);
      }
      public void QueueUpdate(List<string> queueList,
                              List<string> selectorList,
                              bool isAdding,
                              bool noLocal,
                              bool wantActiveFlowIndication,
                              string transactedSessionName,
                              int flowReconnectAttempts,
                              int flowReconnectIntervalInMsecs,
                              bool wantReplay,
                              string wantReplayFromDate,
                              string wantReplayFromMsgId,
                              List<string> settlementPatterns,
                              List<string> requiredSettlements,
                              int clientIndex)
      {
         // Fans out in the same way as TopicUpdate, with the same list instances shared by every
         // client.
         if (clientIndex == ALL_CLIENTS_INDEX)
         {
            foreach (CscsmpClient client in m_clientList)
            {
               client.QueueUpdate(queueList, selectorList, isAdding, noLocal, wantActiveFlowIndication, transactedSessionName, flowReconnectAttempts, flowReconnectIntervalInMsecs, wantReplay, wantReplayFromDate, wantReplayFromMsgId, settlementPatterns, requiredSettlements);
            }
         }
         else
         {
            m_clientList[clientIndex].QueueUpdate(queueList, selectorList, isAdding, noLocal, wantActiveFlowIndication, transactedSessionName, flowReconnectAttempts, flowReconnectIntervalInMsecs, wantReplay, wantReplayFromDate, wantReplayFromMsgId, settlementPatterns, requiredSettlements);
         }
      }

      // Create a temp endpoint on all clients.
      public List<string> TempEndpointUpdate(bool isTopic,
                                             int numEndpoints,
                                             List<string> topicsList,
                                             List<string> selectorsList,
                                             int maxMsgSize,
                                             int quota,
                                             EndpointPermission? permission,
                                             int respectTTL,
                                             bool noLocal,
                                             bool wantActiveFlowIndication,
                                             EndpointDiscardBehavior? discardNotifySender,
                                             int maxMsgRedelivery,
                                             string transactedSessionName,
                                             int flowReconnectAttempts,
                                             int flowReconnectIntervalInMsecs,
                                             bool wantReplay,
                                             string wantReplayFromDate,
                                             string wantReplayFromMsgId,
                                             List<string> settlementPatterns,
                                             List<string> requiredSettlements)
      {
         return TempEndpointUpdate(isTopic, numEndpoints, topicsList, selectorsList, maxMsgSize, quota, permission, respectTTL, noLocal, wantActiveFlowIndication, discardNotifySender, maxMsgRedelivery, transactedSessionName, flowReconnectAttempts, flowReconnectIntervalInMsecs, wantReplay, wantReplayFromDate, wantReplayFromMsgId, settlementPatterns, requiredSettlements, ALL_CLIENTS_INDEX);
      }

      public List<string> TempEndpointUpdate(bool isTopic,
                                             int numEndpoints,
                                             List<string> topicsList,
                                             List<string> selectorsList,
                                             int maxMsgSize,
                                             int quota,
                                             EndpointPermission? permission,
                                             int respectTTL,
                                             bool noLocal,
                                             bool wantActiveFlowIndication,
                                             EndpointDiscardBehavior? discardNotifySender,
                                             int maxMsgRedelivery,
                                             string transactedSessionName,
                                             int flowReconnectAttempts,
                                             int flowReconnectIntervalInMsecs,
                                             bool wantReplay,
                                             string wantReplayFromDate,
                                             string wantReplayFromMsgId,
                                             List<string> settlementPatterns,
                                             List<string> requiredSettlements,
                                             int clientIndex)
      {
         // Collects the endpoint names returned by the chosen client, or by every client in list
         // order, into one list.
         List<string> tempEndpointNameList = new List<string>();

         if (clientIndex == ALL_CLIENTS_INDEX)
         {
            foreach (CscsmpClient client in m_clientList)
            {
               tempEndpointNameList.AddRange(client.TempEndpointUpdate(isTopic, numEndpoints, topicsList, selectorsList, maxMsgSize, quota, permission, respectTTL,
               noLocal, wantActiveFlowIndication, discardNotifySender, maxMsgRedelivery, transactedSessionName,
               flowReconnectAttempts, flowReconnectIntervalInMsecs, wantReplay, wantReplayFromDate, wantReplayFromMsgId, settlementPatterns, requiredSettlements));
            }
         }
         else
         {
            tempEndpointNameList.AddRange(m_clientList[clientIndex].TempEndpointUpdate(isTopic, numEndpoints, topicsList, selectorsList, maxMsgSize, quota, permission, respectTTL,
               noLocal, wantActiveFlowIndication, discardNotifySender, maxMsgRedelivery, transactedSessionName,
               flowReconnectAttempts, flowReconnectIntervalInMsecs, wantReplay, wantReplayFromDate, wantReplayFromMsgId, settlementPatterns, requiredSettlements));
         }

         // Map to the temp endpoint
         if (!isTopic && topicsList != null && topicsList.Count > 0)
         {
            foreach (string tempEndpointName in tempEndpointNameList)
            {
               MapTopics(tempEndpointName, topicsList, true, clientIndex);
            }
         }

         return tempEndpointNameList;
      }

      public FlowStatus GetFlowStatus(string epName, DataTypes.EndpointType epType, int clientIndex)
      {
         // -1 is rejected with its own message before the range check.
         if (clientIndex == ALL_CLIENTS_INDEX)
         {
            throw new ApplicationException("PerfClientCollection: GetFlowStatus only available on specific client index.  Not ALL_CLIENTS_INDEX.");
         }

         if (clientIndex >= 0 && clientIndex < m_clientList.Count)
         {
            return m_clientList[clientIndex].GetFlowStatus(epName, epType);
         }
         else
         {
            StringBuilder strBuilder = new StringBuilder();
            strBuilder.Append("PerfClientCollection: Client Index out of range.  Range (0-");
            strBuilder.Append(m_clientList.Count);
            strBuilder.Append("), Index used: ");
            strBuilder.Append(clientIndex);
            throw new ApplicationException(strBuilder.ToString());
         }
      }

      public void CacheRequest(List<string> topicList,
                               bool subscribe,
                               Messaging.Cache.CacheLiveDataAction liveDataAction,
                               bool waitForConfirm,
                               long minSeq,
                               long maxSeq)
      {
         CacheRequest(topicList, subscribe, liveDataAction, waitForConfirm, minSeq, maxSeq, ALL_CLIENTS_INDEX);
      }

      public void CacheRequest(List<string> topicList,
                               bool subscribe,
                               Messaging.Cache.CacheLiveDataAction liveDataAction,
                               bool waitForConfirm,
                               long minSeq,
                               long maxSeq,
                               int clientIndex)
      {
         // Every client receives the same topic list and sequence bounds.
         if (clientIndex == ALL_CLIENTS_INDEX)
         {
            foreach (CscsmpClient client in m_clientList)
            {
               client.CacheRequest(topicList, subscribe, liveDataAction, waitForConfirm, minSeq, maxSeq);
            }
         }
         else
         {
            m_clientList[clientIndex].CacheRequest(topicList, subscribe, liveDataAction, waitForConfirm, minSeq, maxSeq);
         }
      }

      /// <summary>
      /// -1 cancels on every client; other values have no range check.
      /// </summary>
      public void CancelCacheRequests(int clientIndex)
      {
         if (clientIndex == ALL_CLIENTS_INDEX)
         {
            foreach (CscsmpClient client in m_clientList)
            {
               client.CancelCacheRequests();
            }
         }
         else
         {
            m_clientList[clientIndex].CancelCacheRequests();
         }
      }

      /// <summary>
      /// Always acts on every client; there is no overload that takes an index.
      /// </summary>
      public void ClearSubscriptionMemory()
      {
         foreach (CscsmpClient client in m_clientList)
         {
            client.ClearSubscriptionMemory();
         }
      }

      public void EndpointProvisioning(List<string> endpointList,
                                       bool isTopic,
                                       bool isAdding,
                                       EndpointAccessType? accessType,
                                       int maxMsgSize,
                                       int quota,
                                       EndpointPermission? permission,
                                       int respectTTL,
                                       EndpointDiscardBehavior? discardNotifySender,
                                       int maxMsgRedelivery)
      {
         EndpointProvisioning(endpointList, isTopic, isAdding, accessType, maxMsgSize, quota, permission, respectTTL, discardNotifySender, maxMsgRedelivery, ALL_CLIENTS_INDEX);
      }
      public void EndpointProvisioning(List<string> endpointList,
                                       bool isTopic,
                                       bool isAdding,
                                       EndpointAccessType? accessType,
                                       int maxMsgSize,
                                       int quota,
                                       EndpointPermission? permission,
                                       int respectTTL,
                                       EndpointDiscardBehavior? discardNotifySender,
                                       int maxMsgRedelivery,
                                       int clientIndex)
      {
         // Every client receives the same endpoint list and settings in list order.
         if (clientIndex == ALL_CLIENTS_INDEX)
         {
            foreach (CscsmpClient client in m_clientList)
            {
               client.EndpointProvisioning(endpointList, isTopic, isAdding, accessType, maxMsgSize, quota, permission, respectTTL, discardNotifySender, maxMsgRedelivery);
            }
         }
         else
         {
            m_clientList[clientIndex].EndpointProvisioning(endpointList, isTopic, isAdding, accessType, maxMsgSize, quota, permission, respectTTL, discardNotifySender, maxMsgRedelivery);
         }
      }

      public void UnbindAllTempEndpoints()
      {
         UnbindAllTempEndpoints(ALL_CLIENTS_INDEX);
      }

      /// <summary>
      /// -1 unbinds on every client; other values have no range check.
      /// </summary>
      public void UnbindAllTempEndpoints(int clientIndex)
      {
         if (clientIndex == ALL_CLIENTS_INDEX)
         {
            foreach (CscsmpClient client in m_clientList)
            {
               client.UnbindAllTempEndpoints();
            }
         }
         else
         {
            m_clientList[clientIndex].UnbindAllTempEndpoints();
         }
      }

      public void MapTopics(string queueName, List<string> topicsList, bool isAdding)
      {
         MapTopics(queueName, topicsList, isAdding, ALL_CLIENTS_INDEX);
      }
      /// <summary>
      /// Used directly by callers and by TempEndpointUpdate, which passes its own clientIndex
      /// through.
      /// </summary>
      public void MapTopics(string queueName, List<string> topicsList, bool isAdding, int clientIndex)
      {
         if (clientIndex == ALL_CLIENTS_INDEX)
         {
            foreach (CscsmpClient client in m_clientList)
            {
               client.MapTopics(queueName, topicsList, isAdding);
            }
         }
         else
         {
            m_clientList[clientIndex].MapTopics(queueName, topicsList, isAdding);
         }
      }

      // Function called to start publishing
      // 1) Generates message list one time
      // 2) Starts publishing to all clients
      public void StartPublishing(PublishProperties publishProps, StatsProperties statsCust)
      {
         // Checks run in this order: not already publishing, no pending stop, and a maximum rate
         // not combined with smooth or bursty publishing. Any failure throws before a thread
         // starts.
         List<MsgProperties> msgPropsList = new List<MsgProperties>();

         if (logger.IsInfoEnabled)
         {
            logger.Info("PerfClientCollection: Starting Publishers");
         }
         if (IsPublishing())
         {
            throw new ApplicationException("Already publishing.  Must stop before calling start publishing.");
         }
         if (m_stopPubRequired)
         {
            throw new ApplicationException("Pubs currently stopped.  However, call to stop publishing required to be able to restart the pubs.");
         }
         if (publishProps.MsgRateIsMax)
         {
            // Bursty publishing is rejected only when both burst durations are positive; one
            // positive duration on its own passes.
            if (m_clientProps.SmoothPubCalcLat || (publishProps.BurstDuration > 0 && publishProps.InterBurstDuration > 0))
            {
               throw new ApplicationException("Unsupported publish combination.  Cannot use message rate is max with smooth pubs or bursty pubs.");
            }
         }

         // Sleep if not direct and another publish was just run
         if (publishProps.MsgType != MessageDeliveryMode.Direct && _GetLastPubTime() > DateTime.MinValue)
         {
            // The next run may start 1.1 seconds after the latest publish by any pub thread; if
            // that publish was 500 ms ago, the call sleeps 600 ms.
            TimeSpan durBetweenCalc = _GetLastPubTime().Add(new TimeSpan(0, 0, 0, 1, 100)) - DateTime.UtcNow;
            if (durBetweenCalc > TimeSpan.Zero)
            {
               // Sleep inbetween runs to avoid getting confused acks from previous run
               Thread.Sleep((int)durBetweenCalc.TotalMilliseconds);
            }
         }

         // The message list is built once, with index 0, and the same list is handed to every pub
         // thread.
         int clientIndex = 0;
         if (statsCust.WantSdmCheck)
         {
            DiskUtils.GenMsgListForSdm(publishProps, msgPropsList, clientIndex);
         }
         else
         {
            DiskUtils.GenMsgList(publishProps, msgPropsList, clientIndex);
         }

         // The result is the share for each pub thread, and integer division drops any remainder:
         // 1000 messages, 3 clients and 2 pubs give 1000 / 3 = 333, then 333 / 2 = 166 per thread,
         // so 996 in total.
         long numMsgsPerClient = publishProps.NumMsgsAcrossAllClients / m_clientProps.NumClients / m_clientProps.NumPubsPerClient;

         // If AD Acks are in use with Transacted sessions - make sure to pass.  Else - pass "".
         if (publishProps.ADTransactedSessionNameList.Length != 0 && publishProps.ADTransactedSessionNameList.Length != m_pubThreadsList.Count)
         {
            throw new ApplicationException("Error trying to publishing using transacted sessions.  Session names list not equal to num clients.");
         }

         string sessionName = "";

         // Now start pub thread on every client
         try
         {
            foreach (PubThread thread in m_pubThreadsList)
            {
               if (publishProps.ADTransactedSessionNameList.Length != 0)
               {
                  // IndexOf returns the thread's position in the flat list, so client k's
                  // publisher j takes entry k * NumPubsPerClient + j.
                  sessionName = publishProps.ADTransactedSessionNameList[m_pubThreadsList.IndexOf(thread)];
               }

               thread.ConfigurePublish(msgPropsList, publishProps, statsCust, numMsgsPerClient, sessionName);
               // Each run gets a new Thread; if configuring or starting one thread throws, the
               // threads started before it keep running and the error is wrapped.
               Thread pubThread = new Thread(new ThreadStart(thread.Run));
               pubThread.Start();
            }
         }
         catch (Exception ex)
         {
            throw new ApplicationException("Exception while starting publisher", ex);
         }

         // Waits until at least one thread reports publishing or every thread reports done, so a
         // run that finishes before the first poll does not time out.
         int timeout = 1800; //100ms x 1800 = 3m

         while (!IsPublishing() && !_DonePublishing() && timeout != 0)
         {
            Thread.Sleep(100);
            timeout--;
         }

         if (timeout == 0)
         {
            throw new ApplicationException("Publishing did not start within 3 min.");
         }

         // Reached only when the start succeeded; every earlier throw leaves the flag clear.
         m_stopPubRequired = true;
         // End function
      }

      // Stop Publish 
      public void StopPublishing()
      {
         // Proceeds while any thread is still publishing or while a previous start left the flag
         // set, even if the threads have since finished.
         if (!IsPublishing() && !m_stopPubRequired)
         {
            if (logger.IsDebugEnabled)
            {
               logger.Debug("PerfClientCollection: Publishing already stopped. Returning.");
            }
            return;
         }

         if (logger.IsInfoEnabled)
         {
            logger.Info("PerfClientCollection: Stopping Publishers.");
         }

         // window blocked means start won't work
         // first need to call stop to unblock window
         // Remember to reset needed

         m_stopPubRequired = false;

         // The flag is cleared before the threads are signalled, so even if the wait below times
         // out and throws, the next start call is not blocked by the flag.
         foreach (PubThread thread in m_pubThreadsList)
         {
            thread.StopPublish();
         }
         logger.Info("PerfClientCollection: Pub threads stopped");

         // Polls every 100 ms for up to 1800 polls, which is three minutes, until no pub thread
         // reports publishing.
         int timeout = 1800; //100ms x 1800= 3m
         while (IsPublishing() && timeout != 0)
         {
            Thread.Sleep(100);
            timeout--;
         }
         if (timeout == 0)
         {
            throw new ApplicationException("Publishing did not stop within time.");
         }

         logger.Info("PerfClientCollection: Publishing stopped ok");
      }

      // Just check thread status
      public bool IsPublishing()
      {
         // True as soon as any one pub thread reports publishing.
         bool isPublishing = false;
         foreach (PubThread thread in m_pubThreadsList)
         {
            if (thread.IsPublishing)
            {
               isPublishing = true;
               break;
            }
         }

         return isPublishing;
      }

      /// <summary>
      /// Sends one message on the calling thread through each client's PublishMsg with thread
      /// number 0, without using the pub threads. It is guarded by the same running and stop-flag
      /// checks as StartPublishing.
      /// </summary>
      public void PublishMsg(PublishProperties publishProps, StatsProperties statsCust, int clientIndex)
      {
         List<MsgProperties> msgPropsList = new List<MsgProperties>();

         if (logger.IsInfoEnabled)
         {
            logger.Info("PerfClientCollection: Publish Msg");
         }
         if (IsPublishing())
         {
            throw new ApplicationException("Already publishing.  Must stop before calling Publish Msg.");
         }
         if (m_stopPubRequired)
         {
            throw new ApplicationException("Pubs currently stopped.  However, call to stop publishing required to be able to Publish Msg.");
         }

         try
         {
            int pubThreadNum = 0;
            if (statsCust.WantSdmCheck)
            {
               DiskUtils.GenMsgListForSdm(publishProps, msgPropsList, pubThreadNum);
            }
            else
            {
               DiskUtils.GenMsgList(publishProps, msgPropsList, pubThreadNum);
            }
            // More than one generated message throws. An empty list fails at msgPropsList[0]
            // instead, and the catch below wraps that error as well.
            if (msgPropsList.Count > 1)
            {
               throw new ApplicationException("Properties generated message list when trying to publish a single message.");
            }

            int threadNum = 0;
            // Any positive ADAckImmediatelyInterval sets the immediate-ack flag on the single
            // message.
            if (publishProps.ADAckImmediatelyInterval > 0)
            {
               msgPropsList[0].ADAckImmediately = true;
            }

            string sessionName = "";

            if (clientIndex == ALL_CLIENTS_INDEX)
            {
               // Here the session name list must match the number of clients, not the number of
               // pub threads as in StartPublishing.
               if (publishProps.ADTransactedSessionNameList.Length != 0 && publishProps.ADTransactedSessionNameList.Length != m_clientList.Count)
               {
                  throw new ApplicationException("Error trying to publishing using transacted sessions.  Session names list not equal to num clients.");
               }

               foreach (CscsmpClient client in m_clientList)
               {
                  // If AD Acks are in use with Transacted sessions - make sure to pass.  Else - pass "".
                  if (publishProps.ADTransactedSessionNameList.Length != 0)
                  {
                     // IndexOf gives the client's position, so entry i goes to client i.
                     sessionName = publishProps.ADTransactedSessionNameList[m_clientList.IndexOf(client)];
                  }

                  // Every client receives the same MsgProperties object; it is stamped with
                  // message id 1 and send ticks 0 for each client before that client's reset and
                  // send.
                  client.UpdatePublishProps(publishProps, threadNum, sessionName);
                  client.TxStatsProps = statsCust;
                  long msgId = 1;  // the single message is message 1.
                  long sendTicks = 0; // 0: stamped now
                  client.UpdateToolData(msgPropsList[0], msgId, sendTicks, -1, -1, -1);
                  client.ResetMsg(threadNum);
                  client.PublishMsg(msgPropsList[0], threadNum);
               }
            }
            else
            {
               // With a specific index the session name stays empty, so the transacted session
               // list is not used. There is no range check, and an invalid index is wrapped by the
               // catch below.
               CscsmpClient client = m_clientList[clientIndex];

               client.UpdatePublishProps(publishProps, threadNum, sessionName);
               client.TxStatsProps = statsCust;
               long msgId = 1;  // the single message is message 1.
               long sendTicks = 0; // 0: stamped now
               client.UpdateToolData(msgPropsList[0], msgId, sendTicks, -1, -1, -1);
               client.ResetMsg(threadNum);
               client.PublishMsg(msgPropsList[0], threadNum);

            }
         }
         catch (Exception ex)
         {
            throw new ApplicationException("Exception while publishing message", ex);
         }
      }

      // Function called to start cache requesting
      public void StartCacheRequesting(CacheProperties cacheProps)
      {
         // Follows the same guard, launch, poll and flag pattern as StartPublishing, with one
         // thread per client and no pacing between runs.
         if (logger.IsInfoEnabled)
         {
            logger.Info("PerfClientCollection: Starting Cache Requesting");
         }
         if (IsCacheRequesting())
         {
            throw new ApplicationException("Already Cache Requesting.  Must stop before calling start.");
         }
         if (m_stopCacheRequired)
         {
            throw new ApplicationException("Cache Threads currently stopped.  However, call to stop cache requesting is required to be able to restart the threads.");
         }

         // Now start cache thread on every client
         try
         {
            foreach (CacheThread thread in m_cacheThreadsList)
            {
               thread.ConfigurePublish(cacheProps);
               Thread pubThread = new Thread(new ThreadStart(thread.Run));
               pubThread.Start();
            }
         }
         catch (Exception ex)
         {
            throw new ApplicationException("Exception while starting cache requesting", ex);
         }

         int timeout = 1800; //100ms x 1800 = 3m

         // Waits until at least one cache thread reports active or every thread reports done, for
         // up to three minutes.
         while (!IsCacheRequesting() && !_DoneCacheRequesting() && timeout != 0)
         {
            Thread.Sleep(100);
            timeout--;
         }

         if (timeout == 0)
         {
            throw new ApplicationException("Cache Requesting did not start within 3 min.");
         }

         m_stopCacheRequired = true;
         // End function
      }

      public void StopCacheRequesting()
      {
         // Proceeds while any cache thread is active or while the stop flag from a previous start
         // is still set.
         if (!IsCacheRequesting() && !m_stopCacheRequired)
         {
            if (logger.IsDebugEnabled)
            {
               logger.Debug("PerfClientCollection: Cache Requesting already stopped. Returning.");
            }
            return;
         }

         if (logger.IsInfoEnabled)
         {
            logger.Info("PerfClientCollection: Stopping Cache Requesting.");
         }

         // window blocked means start won't work
         // first need to call stop to unblock window
         // Remember to reset needed

         m_stopCacheRequired = false;

         // The flag was cleared before this loop, so a timeout below still leaves the next start
         // call unblocked.
         foreach (CacheThread thread in m_cacheThreadsList)
         {
            thread.StopPublish();
         }

         if (logger.IsInfoEnabled)
         {
            logger.Info("PerfClientCollection: cache threads stopped");
         }

         int timeout = 1800; //100ms x 1800= 3m
         while (IsCacheRequesting() && timeout != 0)
         {
            Thread.Sleep(100);
            timeout--;
         }
         if (timeout == 0)
         {
            throw new ApplicationException("Cache Requesting did not stop within time.");
         }

         if (logger.IsInfoEnabled)
         {
            logger.Info("PerfClientCollection: cache requesting stopped ok");
         }
      }


      // Just check thread status
      public bool IsCacheRequesting()
      {
         // Reads each cache thread's IsPublishing property and returns true as soon as one of them
         // reports it.
         bool isPublishing = false;
         foreach (CacheThread thread in m_cacheThreadsList)
         {
            if (thread.IsPublishing)
            {
               isPublishing = true;
               break;
            }
         }

         return isPublishing;
      }

      // Function called to start queue browsing
      public void StartQueueBrowsing(QueueBrowserProperties browseProps)
      {
         // Follows the same guard, launch, poll and flag pattern as StartPublishing, with one
         // browser thread per client.
         if (logger.IsInfoEnabled)
         {
            logger.Info("PerfClientCollection: StartQueueBrowsing");
         }
         if (IsQueueBrowsing())
         {
            throw new ApplicationException("Already browsing.  Must stop before calling start.");
         }
         if (m_stopBrowseRequired)
         {
            throw new ApplicationException("Browse Threads currently stopped.  However, call to stop browsing is required to be able to restart the threads.");
         }

         // Now start browser thread on every client
         try
         {
            foreach (QueueBrowserThread thread in m_browserThreadsList)
            {
               thread.Configure(browseProps);
               Thread pubThread = new Thread(new ThreadStart(thread.Run));
               pubThread.Start();
            }
         }
         catch (Exception ex)
         {
            throw new ApplicationException("Exception while starting browsing", ex);
         }

         int timeout = 1800; //100ms x 1800 = 3m

         // Waits until at least one browser thread reports active or every thread reports done,
         // for up to three minutes.
         while (!IsQueueBrowsing() && !_DoneQueueBrowsing() && timeout != 0)
         {
            Thread.Sleep(100);
            timeout--;
         }

         if (timeout == 0)
         {
            throw new ApplicationException("Queue browsing did not start within 3 min.");
         }

         m_stopBrowseRequired = true;
         // End function
      }

      public void StopQueueBrowsing()
      {
         // Proceeds while any browser thread is active or while the stop flag from a previous
         // start is still set.
         if (!IsQueueBrowsing() && !m_stopBrowseRequired)
         {
            if (logger.IsDebugEnabled)
            {
               logger.Debug("PerfClientCollection: Queue browse already stopped. Returning.");
            }
            return;
         }

         if (logger.IsInfoEnabled)
         {
            logger.Info("PerfClientCollection: Stopping Queue.");
         }

         // window blocked means start won't work
         // first need to call stop to unblock window
         // Remember to reset needed

         m_stopBrowseRequired = false;

         // The flag was cleared before this loop, so a timeout below still leaves the next start
         // call unblocked.
         foreach (QueueBrowserThread thread in m_browserThreadsList)
         {
            thread.StopPublish();
         }

         if (logger.IsInfoEnabled)
         {
            logger.Info("PerfClientCollection: queue browse stopped");
         }

         int timeout = 1800; //100ms x 1800= 3m
         while (IsQueueBrowsing() && timeout != 0)
         {
            Thread.Sleep(100);
            timeout--;
         }
         if (timeout == 0)
         {
            throw new ApplicationException("Queue browsing did not stop within time.");
         }

         if (logger.IsInfoEnabled)
         {
            logger.Info("PerfClientCollection: queue browsing stopped ok");
         }
      }


      // Just check thread status
      public bool IsQueueBrowsing()
      {
         // Reads each browser thread's IsPublishing property and returns true as soon as one of
         // them reports it.
         bool isPublishing = false;
         foreach (QueueBrowserThread thread in m_browserThreadsList)
         {
            if (thread.IsPublishing)
            {
               isPublishing = true;
               break;
            }
         }

         return isPublishing;
      }

      public PerfStats GetRxStats()
      {
         return GetRxStats(ALL_CLIENTS_INDEX);
      }

      // Aggregates all clients stats together
      public PerfStats GetRxStats(int clientIndex)
      {
         // For -1, builds a new PerfStats named "Aggregate", with the same latency settings as
         // each client's stats, and merges every client's RxStats into it. For a specific index it
         // returns that client's RxStats.
         if (clientIndex == ALL_CLIENTS_INDEX)
         {
            PerfStats combinedStats = new
            PerfStats("Aggregate",
               m_rxStatsProps.LatencyNumBuckets,
               m_rxStatsProps.LatencyGranularity,
               m_rxStatsProps.LatencyWarmupInSec,
               HighResolutionCounter.Frequency);

            foreach (CscsmpClient client in m_clientList)
            {
               PerfStats stats = client.RxStats;
               combinedStats.Aggregate(stats);
            }

            return combinedStats;
         }

         return m_clientList[clientIndex].RxStats;
      }

      // Resets rx stats on all clients
      public void ResetStats()
      {
         ResetStats(ALL_CLIENTS_INDEX);
      }

      /// <summary>
      /// For -1, resets every client's receive stats, every pub thread and every cache thread;
      /// browser threads are not reset. For a single client it resets that client, its slice of pub
      /// threads and its cache thread. For example, index 2 with 3 pubs per client resets pub
      /// threads 6 to 8.
      /// </summary>
      public void ResetStats(int clientIndex)
      {
         // Reset Receive stats on all clients
         if (clientIndex == ALL_CLIENTS_INDEX)
         {
            foreach (CscsmpClient client in m_clientList)
            {
               client.ResetStats();
            }

            // Reset tx stats on all pub threads
            foreach (PubThread thread in m_pubThreadsList)
            {
               thread.Reset();
            }

            // Reset tx stats on all cache threads
            foreach (CacheThread thread in m_cacheThreadsList)
            {
               thread.Reset();
            }
         }
         else
         {
            // Reset receive
            m_clientList[clientIndex].ResetStats();
            // Reset tx stats on the client's pub threads, which sit together in the flat list
            foreach (PubThread thread in m_pubThreadsList.GetRange(clientIndex * m_clientProps.NumPubsPerClient, m_clientProps.NumPubsPerClient))
            {
               thread.Reset();
            }
            // Reset tx stats on all cache threads
            m_cacheThreadsList[clientIndex].Reset();
         }
      }

      /// <summary>
      /// stat is a numeric identifier passed unchanged to each client.
      /// </summary>
      public long GetSdkStat(int stat)
      {
         return GetSdkStat(stat, ALL_CLIENTS_INDEX);
      }
      // Aggregates all clients stats together
      public long GetSdkStat(int stat, int clientIndex)
      {
         // For -1 the value is the sum of the stat over every client; otherwise it is the chosen
         // client's own value.
         long sdkStat = 0;
         if (clientIndex == ALL_CLIENTS_INDEX)
         {
            foreach (CscsmpClient client in m_clientList)
            {
               sdkStat += client.GetSdkStat(stat);
            }
         }
         else
         {
            sdkStat = m_clientList[clientIndex].GetSdkStat(stat);
         }

         return sdkStat;
      }

      // Aggregates all client tx stats together
      public PerfStats GetTxStats()
      {
         return GetTxStats(ALL_CLIENTS_INDEX);
      }

      // Aggregates client specified tx stats together
      public PerfStats GetTxStats(int clientIndex)
      {
         // For -1, every pub thread's TxStats is merged into a fresh aggregate that has zero
         // latency buckets, granularity and warmup.
         if (clientIndex == ALL_CLIENTS_INDEX)
         {
            // First element does not need granularity or latency buckets (only timestamp).  Also does not need warmup since this is an aggregate.
            int numBuckets = 0;
            int granularity = 0;
            int warmup = 0;

            PerfStats combinedStats = new PerfStats("Aggregate", numBuckets, granularity, warmup, HighResolutionCounter.Frequency);

            foreach (PubThread thread in m_pubThreadsList)
            {
               PerfStats stats = thread.TxStats;
               combinedStats.Aggregate(stats);
            }
            return combinedStats;
         }

         // clientIndex is used here as a position in the flat pub thread list, not in the client
         // list; with 2 pubs per client, index 1 returns client 0's second pub thread.
         return m_pubThreadsList[clientIndex].TxStats;
      }

      // Calculates tx throughput
      public double GetTxThroughPut()
      {
         // Divides the total of sent messages by the time from the earliest publish or cache start
         // to the latest end. For example, 5000 messages over 2.5 seconds give 2000 per second.
         DateTime pubStartTime = _GetPubStartTime();
         DateTime cacheStartTime = _GetCacheStartTime();

         // Both helpers return DateTime.MaxValue when no thread has started, so the earlier of the
         // two times is MaxValue only if nothing has started; in that case the result is 0.
         DateTime startTime = pubStartTime.CompareTo(cacheStartTime) < 0 ? pubStartTime : cacheStartTime;
         if (startTime == DateTime.MaxValue)
         {
            return 0;
         }

         DateTime pubEndTime = _GetPubEndTime();
         DateTime cacheEndTime = _GetCacheEndTime();

         // The end helpers return DateTime.MinValue until a thread records an end time, so
         // MinValue here means work is still running and the current time is used instead.
         DateTime endTime = pubEndTime.CompareTo(cacheEndTime) > 0 ? pubEndTime : cacheEndTime;
         // this will only happen if still pubbing since end time = min value when not done
         if (endTime == DateTime.MinValue)
         {
            endTime = DateTime.UtcNow;
         }

         TimeSpan end = endTime - startTime;
         // A zero or negative span returns 0 rather than dividing by it.
         if (end <= TimeSpan.Zero)
         {
            return 0;
         }

         // TX_STAT_OFFSET is added to the session stat id to select the client's transmit counter,
         // which is then summed across every client.
         double pubbedMsgs = GetSdkStat((int)SessionTxStat.TotalMessages + CscsmpClient.TX_STAT_OFFSET);
         double msgsPerSec = pubbedMsgs / end.TotalSeconds;

         return msgsPerSec;
      }

      // Returns the last ackd msg id for each client
      public List<string> getLastAckedMsgId(int clientIndex)
      {
         // Returns one string per client, in list order, or a single entry for a specific index.
         List<string> returnList = new List<string>();
         if (clientIndex == ALL_CLIENTS_INDEX)
         {
            foreach (CscsmpClient client in m_clientList)
            {
               returnList.Add(String.Format("{0}", client.LastAckedMsgId));
            }
         }
         else
         {
            returnList.Add(String.Format("{0}", m_clientList[clientIndex].LastAckedMsgId));
         }

         return returnList;
      }

      public List<string> GetClientName(int clientIndex)
      {
         // Returns one name per client, in list order, or a single name for a specific index.
         List<string> clientNameList = new List<string>();
         if (clientIndex == ALL_CLIENTS_INDEX)
         {
            foreach (CscsmpClient client in m_clientList)
            {
               clientNameList.Add(client.GetClientName());
            }
         }
         else
         {
            clientNameList.Add(m_clientList[clientIndex].GetClientName());
         }

         return clientNameList;
      }

      public void UpdateAuthOnReconnect(int clientIndex, string accessToken, string idToken)
      {
         // -1 hands the same tokens to every client; other values have no range check.
         if (clientIndex == ALL_CLIENTS_INDEX)
         {
            foreach (CscsmpClient client in m_clientList)
            {
               client.UpdateAuthOnReconnect(accessToken, idToken);
            }
         }
         else
         {
            m_clientList[clientIndex].UpdateAuthOnReconnect(accessToken, idToken);
         }
      }

      public void SetClientName(string name, int clientIndex)
      {
         // Valid indexes run from 0 to Count - 1; -1 is not treated as all clients and throws
         // here.
         if (clientIndex >= 0 && clientIndex < m_clientList.Count)
         {
            m_clientList[clientIndex].SetClientName(name);
         }
         else
         {
            throw new ApplicationException("PerfClientCollection: Client Index out of range." +
            "Range (0-" + (m_clientList.Count - 1).ToString() + "), Index used: " + clientIndex.ToString());
         }
      }

      public Dictionary<string, string> GetRtrCapabilities()
      {
         // Reads from the first client only; an empty client list raises
         // ArgumentOutOfRangeException.
         return m_clientList[0].GetRtrCapabilities();
      }

      public string RequestReply(string topic, string request, int clientIndex)
      {
         // Only a single client can be used, and -1 throws the out-of-range error.
         if (clientIndex >= 0 && clientIndex < m_clientList.Count)
         {
            return m_clientList[clientIndex].RequestReply(topic, request);
         }
         else
         {
            throw new ApplicationException("PerfClientCollection: Client Index out of range." +
            "Range (0-" + (m_clientList.Count - 1).ToString() + "), Index used: " + clientIndex.ToString());
         }
      }

      public SDKErrorInfo GetLastErrorResponse(int clientIndex)
      {
         // -1 is allowed only when there is at most one client; with no clients, reading position
         // 0 raises ArgumentOutOfRangeException.
         if (clientIndex == ALL_CLIENTS_INDEX)
         {
            if (m_clientList.Count > 1)
            {
               throw new ApplicationException("PerfClientCollection: Cannot request last error on all clients if there is more than 1 client in object");
            }
            return m_clientList[0].LastErrorResponse;
         }
         else
         {
            return m_clientList[clientIndex].LastErrorResponse;
         }
      }

      public void ClearLastErrorResponse(int clientIndex)
      {
         // -1 clears the last error on every client; other values have no range check.
         if (clientIndex == ALL_CLIENTS_INDEX)
         {
            foreach (CscsmpClient client in m_clientList)
            {
               client.ClearLastErrorResponse();
            }
         }
         else
         {
            m_clientList[clientIndex].ClearLastErrorResponse();
         }
      }

      public LastMessageDetails GetLastMessageDetails(int clientIndex)
      {
         // Requires a specific client; -1 throws and other values have no range check.
         if (clientIndex == ALL_CLIENTS_INDEX)
         {
            throw new ApplicationException("PerfClientCollection: Cannot request last message details on all clients, must specify a client");
         }
         else
         {
            return m_clientList[clientIndex].GetLastMessageDetails();
         }
      }

      public List<LastMessageDetails> GetLastMessagesDetails(int clientIndex, int numMsgs)
      {
         // numMsgs is passed unchanged to the chosen client.
         if (clientIndex == ALL_CLIENTS_INDEX)
         {
            throw new ApplicationException("PerfClientCollection: Cannot request last message details on all clients, must specify a client");
         }
         else
         {
            return m_clientList[clientIndex].GetLastMessagesDetail(numMsgs);
         }
      }
      #endregion

      #region ToString Methods
      public override string ToString()
      {
         StringBuilder outString = new StringBuilder();
         // Joins every client's text in list order with no separator between them.
         foreach (CscsmpClient client in m_clientList)
         {
            outString.Append(client.ToString());
         }

         return outString.ToString();
      }

      #endregion

      #region helper Methods
      bool _DonePublishing()
      {
         // True only when every pub thread reports done; an empty list gives true, which ends the
         // start wait at once.
         bool donePub = true;
         foreach (PubThread thread in m_pubThreadsList)
         {
            if (!thread.IsDone)
            {
               donePub = false;
               break;
            }
         }
         return donePub;
      }

      DateTime _GetPubStartTime()
      {
         // Takes the earliest start time, skipping threads still at DateTime.MaxValue; if none has
         // started the result stays MaxValue.
         DateTime aggStartTime = DateTime.MaxValue;

         foreach (PubThread thread in m_pubThreadsList)
         {
            if (thread.StartTime != DateTime.MaxValue && thread.StartTime < aggStartTime)
            {
               aggStartTime = thread.StartTime;
            }
         }

         return aggStartTime;
      }

      DateTime _GetPubEndTime()
      {
         // Takes the latest end time; if no thread has ended the result stays DateTime.MinValue,
         // which GetTxThroughPut reads as still running.
         DateTime aggEndTime = DateTime.MinValue;

         foreach (PubThread thread in m_pubThreadsList)
         {
            if (thread.EndTime > aggEndTime)
            {
               aggEndTime = thread.EndTime;
            }
         }

         return aggEndTime;
      }

      DateTime _GetLastPubTime()
      {
         // Takes the latest publish time of any pub thread; DateTime.MinValue means none has
         // published, and StartPublishing then skips its pause.
         DateTime lastPubTime = DateTime.MinValue;

         foreach (PubThread thread in m_pubThreadsList)
         {
            if (thread.LastPubTime > lastPubTime)
            {
               lastPubTime = thread.LastPubTime;
            }
         }

         return lastPubTime;
      }

      bool _DoneCacheRequesting()
      {
         // True only when every cache thread reports done; an empty list gives true.
         bool doneCache = true;
         foreach (CacheThread thread in m_cacheThreadsList)
         {
            if (!thread.IsDone)
            {
               doneCache = false;
               break;
            }
         }
         return doneCache;
      }

      DateTime _GetCacheStartTime()
      {
         // Takes the earliest cache start time, skipping threads still at DateTime.MaxValue; if
         // none has started the result stays MaxValue.
         DateTime aggStartTime = DateTime.MaxValue;

         foreach (CacheThread thread in m_cacheThreadsList)
         {
            if (thread.StartTime != DateTime.MaxValue && thread.StartTime < aggStartTime)
            {
               aggStartTime = thread.StartTime;
            }
         }

         return aggStartTime;
      }
      DateTime _GetCacheEndTime()
      {
         // Takes the latest cache end time, or DateTime.MinValue if no cache thread has ended.
         DateTime aggEndTime = DateTime.MinValue;

         foreach (CacheThread thread in m_cacheThreadsList)
         {
            if (thread.EndTime > aggEndTime)
            {
               aggEndTime = thread.EndTime;
            }
         }

         return aggEndTime;
      }

      bool _DoneQueueBrowsing()
      {
         // True only when every browser thread reports done; an empty list gives true.
         bool doneBrowsing = true;
         foreach (QueueBrowserThread thread in m_browserThreadsList)
         {
            if (!thread.IsDone)
            {
               doneBrowsing = false;
               break;
            }
         }
         return doneBrowsing;
      }
      #endregion
   }
}

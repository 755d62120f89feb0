/*
 * Runs a command-line messaging load tool. Main parses options, handles help, error and version
 * exits, and maps the chosen SDK log level onto the console logger and the serdes logger. It then
 * initializes ContextFactory and hands control to RunTraffic. RunTraffic connects a
 * PerfClientCollection and either browses queues or opens transacted sessions and adds
 * subscriptions. It then starts publishing or cache requests, polls until the work ends or Ctrl-C
 * is pressed, and tears down in reverse: subscriptions, transactions, disconnect, then stats and
 * dispose. The static shutdownFlag_s links the Ctrl-C handler to every wait loop.
 */
using C5;
using BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Config;
using BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Core;
using BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Utils;
using Plossum.CommandLine;
using BrarariaSystems.Solclient.Messaging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Threading;
using Version = BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Core.Version;
using Logging = Brararia.SchemaRegistry.Serdes.Core.Logging;

namespace BrarariaSystems.Solclient.Messaging.Tools.Sdkperf
{
  class Program
  {
    /// <summary>
    /// The first Ctrl-C only raises shutdownFlag_s. The wait loops in RunTraffic poll that flag
    /// every 100 ms, so the run still goes through its normal teardown and prints stats. A second
    /// Ctrl-C, arriving while the flag is already set, ends the process at once with code 0,
    /// skipping teardown and stats.
    /// </summary>
    private static void ConsoleCtrlCheck(object sender, ConsoleCancelEventArgs args)
    {
      // Cancelling the event stops the default Ctrl-C handling from terminating the process, so
      // control stays with the polling loops.
      args.Cancel = true;
      if (shutdownFlag_s)
      {
        Console.WriteLine("Multiple ctrl-c received. Exiting.");
        Environment.Exit(0);
      }
      Console.WriteLine("Received ctrl-c");
      shutdownFlag_s = true;
    }

    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    static void Main()
    {
      // The handler is registered before parsing and connecting, so a Ctrl-C during any later
      // stage only sets the flag and does not kill the process.
      Console.CancelKeyPress += new ConsoleCancelEventHandler(ConsoleCtrlCheck);
      CliOptions cliProperties = new CliOptions();
      CommandLineParser parser = new CommandLineParser(cliProperties);
      parser.Parse();
      // postParsing is called after Parse has filled cliProperties and before any option is read
      // below.
      cliProperties.postParsing();

      // The help options are checked before parse errors, so a help request prints usage and exits
      // with 0 even when other arguments are malformed. When several help options are given, the
      // first of Help, MoreHelp and ExamplesHelp wins.
      if (cliProperties.Help)
      {
        cliProperties.PrintUsage();
        Environment.Exit(0);
      }
      if (cliProperties.MoreHelp)
      {
        cliProperties.PrintMoreUsage();
        Environment.Exit(0);
      }
      if (cliProperties.ExamplesHelp)
      {
        cliProperties.PrintExampleUsage();
        Environment.Exit(0);
      }

      // Parse errors are ignored when the version was requested, so version output still works
      // alongside a bad option. Leftover arguments, however, still reach the next branch and exit
      // with 1 even then.
      if (parser.HasErrors && !cliProperties.ShowVersion)
      {
        Console.WriteLine(parser.Errors);
        Console.WriteLine("type sdkperf_cs -h for the option list");
        Environment.Exit(1);
      }
      else if (!parser.RemainingArguments.IsEmpty)
      {
        // Each argument the parser did not consume is echoed, one per output line, before the
        // process exits with code 1.
        Console.WriteLine("Error due to unindentified extra arguments given :");
        foreach (string arg in parser.RemainingArguments)
        {
          Console.WriteLine(arg);
        }
        Console.WriteLine("type sdkperf_cs -h for the option list");
        Environment.Exit(1);
      }

      // configure pub sub log
      PubSubLog.LogLevel loggerLevel;
      // Converts the SDK level to the console logger's scale. Emergency, Alert and Critical all
      // become Fatal, and Warning and Notice both become Warn. Any value not listed falls back to
      // Warn.
      switch (cliProperties.SDKLogLevel)
      {
        case SolLogLevel.Emergency:
        case SolLogLevel.Alert:
        case SolLogLevel.Critical:
          loggerLevel = PubSubLog.LogLevel.Fatal;
          break;

        case SolLogLevel.Debug:
          loggerLevel = PubSubLog.LogLevel.Debug;
          break;

        case SolLogLevel.Info:
          loggerLevel = PubSubLog.LogLevel.Info;
          break;

        case SolLogLevel.Warning:
        case SolLogLevel.Notice:
          loggerLevel = PubSubLog.LogLevel.Warn;
          break;

        case SolLogLevel.Error:
          loggerLevel = PubSubLog.LogLevel.Error;
          break;

        default:
          loggerLevel = PubSubLog.LogLevel.Warn;
          break;
      }

      // Every logger is routed to one console target. The layout prints the time of day as hours,
      // minutes and seconds, then the level, logger name and message.
      PubSubLog.LoggingConfiguration logConfig = new PubSubLog.LoggingConfiguration();
      PubSubLog.ConsoleTarget logConsole = new PubSubLog.ConsoleTarget();
      logConfig.AddTarget("console", logConsole);
      logConsole.Layout = @"${date:format=HH\:mm\:ss} ${level} ${logger} ${message}";
      // The "*" rule names every logger. The console logger keeps this configuration but reads
      // none of it; SetLogLevel below sets its levels after Init.
      PubSubLog.LoggingRule loggingRule = new PubSubLog.LoggingRule("*", loggerLevel, logConsole);
      logConfig.LoggingRules.Add(loggingRule);

      PubSubLog.LogManager.Configuration = logConfig;

      // Prints the mapped level in lower case. For example, Notice maps to Warn and prints "Log
      // level update to : warn".
      Console.WriteLine("Log level update to : " + loggerLevel.ToString().ToLower());

      ContextFactoryProperties contextProperties = new ContextFactoryProperties();
      // The SDK receives the raw SolLogLevel, not the mapped value. So Notice stays Notice for the
      // SDK while the console logger treats it as Warn.
      contextProperties.SolClientLogLevel = cliProperties.SDKLogLevel;

      // Each library name is assigned only when its option is non-empty. Null or "" leaves that
      // property as the constructor set it.
      if ((cliProperties.GssKerberosLib != null) && (cliProperties.GssKerberosLib.Length > 0))
      {
        contextProperties.GssLibraryName = cliProperties.GssKerberosLib;
      }
      if ((cliProperties.SslLib != null) && (cliProperties.SslLib.Length > 0))
      {
        contextProperties.TlsLibraryName = cliProperties.SslLib;
      }
      if ((cliProperties.CryptoLib != null) && (cliProperties.CryptoLib.Length > 0))
      {
        contextProperties.CryptoLibraryName = cliProperties.CryptoLib;
      }

      // This is called before the optional clone and before Init, so both the original and any
      // clone are configured at that point.
      contextProperties.LogToConsoleError();

      // With the clone option, Init receives the object returned by Clone instead of the one built
      // above.
      if (cliProperties.WantCloneProperties)
      {
        contextProperties = (ContextFactoryProperties)contextProperties.Clone();
      }

      // Init comes before the version query in GetVersionStr and before RunTraffic creates any
      // client.
      ContextFactory.Instance.Init(contextProperties);

      // Sets the console logger's levels after Init. Emergency, Alert, Critical and any other value
      // leave them as the logger starts, with Debug to Error all on.
      if (cliProperties.SDKLogLevel == SolLogLevel.Debug)
      {
        PubSubLog.LogManager.SetLogLevel(PubSubLog.LogLevel.Debug);
      }
      else if (cliProperties.SDKLogLevel == SolLogLevel.Info)
      {
        PubSubLog.LogManager.SetLogLevel(PubSubLog.LogLevel.Info);
      }
      else if ((cliProperties.SDKLogLevel == SolLogLevel.Warning) || (cliProperties.SDKLogLevel == SolLogLevel.Notice))
      {
        PubSubLog.LogManager.SetLogLevel(PubSubLog.LogLevel.Warn);
      }
      else if (cliProperties.SDKLogLevel == SolLogLevel.Error)
      {
        PubSubLog.LogManager.SetLogLevel(PubSubLog.LogLevel.Error);
      }

      // Applies the same level choice to the serdes logging configuration. Emergency, Alert,
      // Critical and any unlisted value leave LoggerConfiguration.LogLevel untouched.
      if (cliProperties.SDKLogLevel == SolLogLevel.Debug)
      {
        Logging.LoggerConfiguration.LogLevel = Logging.LogLevel.Debug;
      }
      else if (cliProperties.SDKLogLevel == SolLogLevel.Info)
      {
        Logging.LoggerConfiguration.LogLevel = Logging.LogLevel.Info;
      }
      else if ((cliProperties.SDKLogLevel == SolLogLevel.Warning) || (cliProperties.SDKLogLevel == SolLogLevel.Notice))
      {
        Logging.LoggerConfiguration.LogLevel = Logging.LogLevel.Warn;
      }
      else if (cliProperties.SDKLogLevel == SolLogLevel.Error)
      {
        Logging.LoggerConfiguration.LogLevel = Logging.LogLevel.Error;
      }

      // The version is printed only after Init and logging setup, and the process exits with 0
      // without creating any client.
      if (cliProperties.ShowVersion)
      {
        Console.WriteLine(GetVersionStr());
        Environment.Exit(0);
      }

      // Any exception from the traffic run ends the process with code 1, so the pool check and
      // Cleanup below run only after a normal return. OperationErrorException is caught first so
      // its subcode, response code and error text are printed. Any other exception, including the
      // ApplicationException RunTraffic throws for browsing without queues, goes to the general
      // handler.
      try
      {
        RunTraffic(cliProperties);
      }
      catch (OperationErrorException err)
      {
        Console.WriteLine("OperationErrorException during traffic: {0}, SubCode: {1}, Response Code: {2} Text: {3}",
          err.Message, err.ErrorInfo.SubCode.ToString(), err.ErrorInfo.ResponseCode, err.ErrorInfo.ErrorStr);
        Environment.Exit(1);
      }
      catch (Exception e)
      {
        Console.WriteLine("Error caught while running traffic. Aborting. Error msg: {0}", e.ToString());
        Console.WriteLine(e.StackTrace);
        Environment.Exit(1);
      }

      // An empty string means the pool check passed. A non-empty result is only printed and does
      // not change the exit code, which stays 0.
      string errMsg = CommonUtils.CheckMsgPoolAllocsZero();

      if (errMsg.Length > 0)
      {
        Console.WriteLine("Memory error detected. " + "\n" + errMsg);
      }

      // Cleanup runs after RunTraffic has disconnected and disposed every client.
      ContextFactory.Instance.Cleanup();

      Environment.Exit(0);
    }

    /// <summary>
    /// Prints the end-of-run report from the client collection after disconnect. The send count and
    /// publish rate are always printed, then the aggregate receive summary. Every later section
    /// appears only when its option is set or its counters are non-zero. Aggregate figures use
    /// GetRxStats() and GetSdkStat. The per-client order check details and throughput rows call
    /// GetRxStats(i) for i from 0 to NumClients - 1.
    /// </summary>
    private static void DisplayClientStats(CliOptions cliProperties, PerfClientCollection clients)
    {
      if (cliProperties.WantVerbose)
      {
        Console.WriteLine(clients.ToString());
      }

      Console.WriteLine();
      Console.WriteLine("-------------------------------------------------");
      Console.WriteLine("Aggregate Msgs Sent Stats (Total # clients: {0})", cliProperties.ClientProperties.NumClients);
      // Transmit counters follow the receive counters, from TX_STAT_OFFSET on.
      Console.WriteLine("Total Messages transmitted = {0}", clients.GetSdkStat((int)SessionTxStat.TotalMessages + CscsmpClient.TX_STAT_OFFSET));
      Console.WriteLine("Computed publish rate (msg/sec) = {0:0.##}", clients.GetTxThroughPut());

      Console.WriteLine();
      PerfStats rxStats = clients.GetRxStats();
      StringBuilder heading = new StringBuilder();
      heading.AppendFormat("Aggregate Msgs Recv Stats (Total # clients: {0})", cliProperties.ClientProperties.NumClients);
      Console.Write(DisplayUtils.Summary(rxStats, heading.ToString()));

      // An empty ADAckEventMode means no ack mode was chosen. The section still appears if any ACK
      // or NACK event was counted. The acked-message total is printed only when order checking is
      // on.
      if ((cliProperties.ADAckEventMode != "") ||
          (rxStats.GetStat(PerfStats.StatType.NumAckEvents) > 0) ||
          (rxStats.GetStat(PerfStats.StatType.NumNackEvents) > 0))
      {
        Console.WriteLine();
        Console.WriteLine("AD Pub ACK/NACK stats:");
        Console.WriteLine("  Total ACK Events     = {0}", rxStats.GetStat(PerfStats.StatType.NumAckEvents));
        Console.WriteLine("  Total NACK Events    = {0}", rxStats.GetStat(PerfStats.StatType.NumNackEvents));
        if (cliProperties.StatsProperties.WantOrderCheck)
        {
          Console.WriteLine("  Total ACKED Messages = {0}", rxStats.GetStat(PerfStats.StatType.NumPubMsgsAcked));
        }
      }
      // Shown when either settlement pattern option is non-empty. These receive-side counters are
      // indexed by SessionRxStat directly, with no offset, unlike the transmit total above.
      if ((cliProperties.SettlementPattern != "") || (cliProperties.RequiredSettlementPattern != ""))
      {
        Console.WriteLine();
        Console.WriteLine("AD Sub ACK/NACK stats:");
        Console.WriteLine("  Messages Received Accepted = {0}", clients.GetSdkStat((int)SessionRxStat.SettledAccepted));
        Console.WriteLine("  Messages Received Rejected = {0}", clients.GetSdkStat((int)SessionRxStat.SettledRejected));
        Console.WriteLine("  Messages Received Failed   = {0}", clients.GetSdkStat((int)SessionRxStat.SettledFailed));
      }

      if (cliProperties.StatsProperties.WantOrderCheck)
      {
        Console.WriteLine();
        Console.Write(DisplayUtils.OrderCheckSummary(rxStats, "Message Order Check Summary:"));
        Console.WriteLine();
        // Loops over ClientProperties.NumClients, while AddSubscriptions and RemoveSubscriptions
        // loop over cliProperties.ClientCount.
        for (int i = 0; i < cliProperties.ClientProperties.NumClients; i++)
        {
          Console.Write(DisplayUtils.OrderCheckDetails(clients.GetRxStats(i)));
        }
      }

      if (cliProperties.StatsProperties.WantOrderMemory)
      {
        Console.Write(DisplayUtils.OrderMemory(rxStats, "Message Order Memory:"));
      }

      if (cliProperties.ThroughputPerSubscriber)
      {
        Console.WriteLine();
        Console.WriteLine("Client,Msgs,Throughput:");
        // Prints a header, then one comma-separated row per client: its name, messages received,
        // and throughput computed from NumTputMsgs.
        for (int i = 0; i < cliProperties.ClientProperties.NumClients; i++)
        {
          PerfStats prxStats = clients.GetRxStats(i);
          Console.WriteLine("{0},{1},{2}", prxStats.ClientName,
            prxStats.GetStat(PerfStats.StatType.NumMsgsRecv),
            prxStats.GetThruPut(PerfStats.StatType.NumTputMsgs));
        }
      }

      if (cliProperties.StatsProperties.WantPayloadCheck || cliProperties.StatsProperties.WantSdmCheck)
      {
        Console.WriteLine();
        Console.Write(DisplayUtils.MsgIntegrity(rxStats, "Message Integrity Checking:"));
      }

      if (cliProperties.StatsProperties.WantLatency)
      {
        // The latency report is printed only when at least one latency sample was recorded.
        // Otherwise only a notice is printed.
        if (rxStats.GetStat(PerfStats.StatType.NumLatencyMsgs) > 0)
        {
          Console.WriteLine();
          Console.Write(DisplayUtils.Latency(rxStats, "Latency Stats: ", cliProperties.WantFullLatencyStats));
        }
        else
        {
          Console.WriteLine("No latency samples collected");
        }
      }

      if (cliProperties.StatsProperties.WantCIDStats)
      {
        Console.WriteLine();
        Console.Write(DisplayUtils.Cid(rxStats, "Msgs Received Per Consumer ID:"));
      }

      if (cliProperties.StatsProperties.WantFullMsgCheck)
      {
        Console.WriteLine();
        Console.Write(DisplayUtils.MsgContentCheck(rxStats, "Message Content Inspection Stats:"));
      }

      // An empty CacheName means no cache was configured, so the cache section is skipped.
      if (cliProperties.CacheName != "")
      {
        // Cache answers that arrived after their request had ended, shown as discarded responses.
        long cacheResponsesDiscarded = clients.GetSdkStat((int)SessionRxStat.CacheResponsesDiscarded);
        Console.WriteLine();
        Console.Write(DisplayUtils.CacheStats(rxStats, cacheResponsesDiscarded, "Cache Stats:"));
      }

      // This section depends on no option: it appears whenever the receive stats hold at least one
      // demux entry.
      if (rxStats.DemuxStats.Count > 0)
      {
        Console.WriteLine();
        Console.Write(DisplayUtils.Demux(rxStats, "Msgs Received Per Demux ID:"));
      }

      if (cliProperties.WantMessageObjTypeCheck)
      {
        Console.WriteLine();
        Console.Write(DisplayUtils.MessageObjectTypeCheck(rxStats, "Message Object Type Checking:"));
      }

      // A null or empty schema registry host hides the serdes section.
      if (!String.IsNullOrEmpty(cliProperties.SchemaRegistryHost))
      {
        Console.WriteLine();
        Console.Write(DisplayUtils.Serdes(rxStats, "SERDEs:"));
      }

      Console.WriteLine();
      Console.WriteLine();
    }

    /// <summary>
    /// For each client index, picks exactly one setup path, in priority order: XPE subscriptions,
    /// temporary topic endpoints, temporary queue endpoints, queues, then plain topics or topic
    /// endpoints. A null list and an empty list are treated alike. When ADTransactionSize &gt; 0,
    /// clientTransactionSessionNames is indexed by client, so it must hold one name per client up
    /// to ClientCount. RunTraffic fills it that way before calling here.
    /// </summary>
    private static void AddSubscriptions(CliOptions cliProperties, PerfClientCollection clients,
      List<string> clientTransactionSessionNames)
    {
      // The same update methods remove entries when given false, as RemoveSubscriptions does.
      // subscribeQueueTopics is false here and true there, and is passed to TopicUpdate.
      bool addSubscriptions = true;
      bool subscribeQueueTopics = false;
      for (int index = 0; index < cliProperties.ClientCount; index++)
      {
        List<string> xpeSubs = cliProperties.GetClientSubscriptionList(index);
        List<string> topics = cliProperties.GetClientTopicList(index);
        List<string> queues = cliProperties.GetClientQueueList(index);
        List<string> dtes = cliProperties.GetClientDteList(index);
        List<string> selectors = cliProperties.GetClientSelectorsList(index);
        string transactedSessionName = "";
        if (cliProperties.ADTransactionSize > 0)
        {
          transactedSessionName = clientTransactionSessionNames[index];
        }
        // A client with nothing to set up is skipped with an info message. The temporary endpoint
        // counts are global options rather than per client, so when either is non-zero no client
        // is skipped here.
        if (((xpeSubs == null) || (xpeSubs.Count == 0))
          && (cliProperties.NumTempTopicEndpoints == 0) && (cliProperties.NumTempQueueEndpoints == 0)
          && ((topics == null) || (topics.Count == 0))
          && ((queues == null) || (queues.Count == 0))
          && ((dtes == null) || (dtes.Count == 0))
          && ((selectors == null) || (selectors.Count == 0)))
        {
          if (logger.IsInfoEnabled)
          {
            logger.Info("No subscriptions to add.");
          }
          continue;
        }

        // Once a client has XPE subscriptions, its topics, queues, endpoints and selectors are not
        // used by this method at all.
        if ((xpeSubs != null) && (xpeSubs.Count > 0))
        {
          // xpe subscriptions
          clients.SubscriptionUpdate(xpeSubs, addSubscriptions, cliProperties.SubscriptionClientName,
            Utils.DataTypes.SubscriptionType.Xpe, index);
        }
        else if (cliProperties.NumTempTopicEndpoints > 0)
        {
          // temporary topic endpoints with no queues
          bool endpointIsTopic = true;
          // Temporary topic endpoints receive this client's topics and selectors directly. The
          // list of created names returned by this call is discarded.
          clients.TempEndpointUpdate(endpointIsTopic, cliProperties.NumTempTopicEndpoints, 
            topics,
            selectors,
            cliProperties.PEMaxMsgSize,
            cliProperties.PEQuota,
            cliProperties.PEPermission,
            cliProperties.PERespectTTL,
            cliProperties.WantNoLocal,
            cliProperties.ADActiveFlowIndication,
            cliProperties.DiscardNotifySender,
            cliProperties.PEMaxMsgRedelivery,
            transactedSessionName,
            cliProperties.FlowReconnectAttempts, cliProperties.FlowReconnectIntervalInMsecs,
            cliProperties.WantReplay, cliProperties.WantReplayFromDate, cliProperties.WantReplayFromMsgId,
            null, null,
            index);
        }
        else if (cliProperties.NumTempQueueEndpoints > 0)
        {
          // temporary queue endpoints, topics may be subscribed or we will publish to them
          bool endpointIsTopic = false;
          // Temporary queues are created without topics. The returned names are then either mapped
          // to the client's topics or, when there are no topics, become the publish queue list.
          List<string> createdTempQueues = clients.TempEndpointUpdate(endpointIsTopic,
            cliProperties.NumTempQueueEndpoints,
            null,
            selectors,
            cliProperties.PEMaxMsgSize,
            cliProperties.PEQuota,
            cliProperties.PEPermission,
            cliProperties.PERespectTTL,
            cliProperties.WantNoLocal,
            cliProperties.ADActiveFlowIndication,
            cliProperties.DiscardNotifySender,
            cliProperties.PEMaxMsgRedelivery,
            transactedSessionName,
            cliProperties.FlowReconnectAttempts, cliProperties.FlowReconnectIntervalInMsecs,
            cliProperties.WantReplay, cliProperties.WantReplayFromDate, cliProperties.WantReplayFromMsgId,
            null, null,
            index);
          if ((topics != null) && (topics.Count > 0))
          {
            // subscribe to the topics
            foreach (string queue in createdTempQueues)
            {
              clients.MapTopics(queue, topics, true, index);
            }
          }
          else
          {
            // The assignment replaces any earlier value. With several clients taking this path,
            // the last client's temporary queues are the ones published to.
            cliProperties.PublishProperties.QueuesList = createdTempQueues.ToArray();
          }
        }
        else if ((queues != null) && (queues.Count > 0))
        {
          // queues, possibly with topics
          if (cliProperties.WantProvisionedEndpoints)
          {
            // provision durable or non-durable queues
            bool endpointIsTopic = false;
            // When requested, provisioning runs before QueueUpdate, and topic mapping runs after
            // it. RemoveSubscriptions reverses this order: it unmaps topics, updates the queues,
            // then removes provisioning.
            clients.EndpointProvisioning(queues, endpointIsTopic, addSubscriptions,
              cliProperties.PEAccessType,
              cliProperties.PEMaxMsgSize,
              cliProperties.PEQuota,
              cliProperties.PEPermission,
              cliProperties.PERespectTTL,
              cliProperties.DiscardNotifySender,
              cliProperties.PEMaxMsgRedelivery,
              index);
          }
          clients.QueueUpdate(queues, selectors, addSubscriptions, cliProperties.WantNoLocal, cliProperties.ADActiveFlowIndication,
            transactedSessionName,
            cliProperties.FlowReconnectAttempts, cliProperties.FlowReconnectIntervalInMsecs,
            cliProperties.WantReplay, cliProperties.WantReplayFromDate, cliProperties.WantReplayFromMsgId,
            null, null,
            index);
          if ((topics != null) && (topics.Count > 0))
          {
            // subscribe queues to the topics
            foreach (string queue in queues)
            {
              clients.MapTopics(queue, topics, true, index);
            }
          }
        }
        else
        {
          // Plain topics are used only when no DTEs are given, and topics plus DTEs set up topic
          // endpoints. Reaching the error message means the client has no topics but has DTEs or
          // selectors; nothing is set up for it.
          if ((topics != null) && (topics.Count > 0) &&
              ((dtes == null) || (dtes.Count == 0)))
          {
            // just topics
            if (cliProperties.CacheRequestOnSubscribe)
            {
              // cache request and subscription match
              // sub only, cache request only
              bool subscribeAndCacheRequest = true;
              // The subscription and the cache request are issued together in one call for this
              // client's topics, with live-data handling taken from CacheLiveData.
              bool usePubsubOverSolcache = true;
              long suspectMessages = -1;
              long timeout = -1;
              clients.CacheRequest(topics, subscribeAndCacheRequest, cliProperties.CacheLiveData, 
                usePubsubOverSolcache, suspectMessages, timeout,
                index);
            }
            else
            {
              // regular pubsub topic subscriptions
              clients.SubscriptionUpdate(topics, addSubscriptions, cliProperties.SubscriptionClientName,
                Utils.DataTypes.SubscriptionType.Topic, index);
            }
          }
          else if ((topics != null) && (topics.Count > 0)
            && (dtes != null) && (dtes.Count > 0))
          {
            // topic endpoints setup
            if (cliProperties.WantProvisionedEndpoints)
            {
              // provision durable or non-durable topic endpoints
              bool endpointIsTopic = true;
              // Topic endpoints are provisioned, when requested, before TopicUpdate binds them
              // with this client's topics and selectors.
              clients.EndpointProvisioning(dtes, endpointIsTopic, addSubscriptions,
                cliProperties.PEAccessType,
                cliProperties.PEMaxMsgSize,
                cliProperties.PEQuota,
                cliProperties.PEPermission,
                cliProperties.PERespectTTL,
                cliProperties.DiscardNotifySender,
                cliProperties.PEMaxMsgRedelivery,
                index);
            }
            clients.TopicUpdate(dtes, topics, selectors,
              addSubscriptions, subscribeQueueTopics, 
              cliProperties.WantNoLocal, cliProperties.ADActiveFlowIndication,
              transactedSessionName,
              cliProperties.FlowReconnectAttempts, cliProperties.FlowReconnectIntervalInMsecs,
              cliProperties.WantReplay, cliProperties.WantReplayFromDate, cliProperties.WantReplayFromMsgId,
              null, null,
              index);
          }
          else
          {
            // error
            Console.WriteLine("Error in subscriptions configuration.  Unexpected parameter setup.  Skipping subscriptions provisioning.");
          }
        }
      }
    }

    /// <summary>
    /// Undoes AddSubscriptions per client, using the same branch priority, and rereads each list
    /// from cliProperties. It has no skip for clients without configuration and no cache-request
    /// branch, so topics that were added with a cache request are removed as plain topic
    /// subscriptions. Every temporary endpoint of a client is released in one call, whatever its
    /// type or count.
    /// </summary>
    private static void RemoveSubscriptions(CliOptions cliProperties, PerfClientCollection clients,
      List<string> clientTransactedSessionNames)
    {
      // false tells the shared update methods to remove rather than add.
      bool removeSubscriptions = false;
      bool subscribeQueueTopics = true;
      for (int index = 0; index < cliProperties.ClientCount; index++)
      {
        List<string> xpeSubs = cliProperties.GetClientSubscriptionList(index);
        List<string> topics = cliProperties.GetClientTopicList(index);
        List<string> queues = cliProperties.GetClientQueueList(index);
        List<string> dtes = cliProperties.GetClientDteList(index);
        List<string> selectors = cliProperties.GetClientSelectorsList(index);
        string transactedSessionName = "";
        if (cliProperties.ADTransactionSize > 0)
        {
          transactedSessionName = clientTransactedSessionNames[index];
        }

        if ((xpeSubs != null) && (xpeSubs.Count > 0))
        {
          // xpe subscriptions
          clients.SubscriptionUpdate(xpeSubs, removeSubscriptions, cliProperties.SubscriptionClientName, Utils.DataTypes.SubscriptionType.Xpe, index);

        }
        // unbind any temp endpoints, which AddSubscriptions sets up before queues and topics
        else if ((cliProperties.NumTempTopicEndpoints > 0) || (cliProperties.NumTempQueueEndpoints > 0))
        {
          clients.UnbindAllTempEndpoints(index);
        }
        else if ((queues != null) && (queues.Count > 0))
        {
          // queues, possibly with topics
          if ((topics != null) && (topics.Count > 0))
          {
            // unsubscribe queues from the topics
            foreach (string queue in queues)
            {
              clients.MapTopics(queue, topics, false, index);
            }
          }

          clients.QueueUpdate(queues, selectors,
            removeSubscriptions, cliProperties.WantNoLocal, cliProperties.ADActiveFlowIndication,
            transactedSessionName,
            cliProperties.FlowReconnectAttempts, cliProperties.FlowReconnectIntervalInMsecs,
            cliProperties.WantReplay, cliProperties.WantReplayFromDate, cliProperties.WantReplayFromMsgId,
            null, null,
            index);

          if (cliProperties.WantProvisionedEndpoints)
          {
            // remove provisioning of durable or non-durable queues
            bool endpointIsTopic = false;
            clients.EndpointProvisioning(queues, endpointIsTopic, removeSubscriptions,
              cliProperties.PEAccessType,
              cliProperties.PEMaxMsgSize,
              cliProperties.PEQuota,
              cliProperties.PEPermission,
              cliProperties.PERespectTTL,
              cliProperties.DiscardNotifySender,
              cliProperties.PEMaxMsgRedelivery,
              index);
          }
        }
        else
        {
          // Plain topics are removed only when there are no DTEs, mirroring the add path. A client
          // with DTEs or selectors but no topics matches neither branch and nothing is removed.
          if ((topics != null) && (topics.Count > 0)
              && ((dtes == null) || (dtes.Count == 0)))
          {
            // regular pubsub subscriptions
            clients.SubscriptionUpdate(topics, removeSubscriptions, cliProperties.SubscriptionClientName,
              Utils.DataTypes.SubscriptionType.Topic, index);

          }
          else if ((topics != null) && (topics.Count > 0)
            && (dtes != null) && (dtes.Count > 0))
          {
            // topic endpoints
            clients.TopicUpdate(dtes, topics,
              selectors,
              removeSubscriptions, subscribeQueueTopics,
              cliProperties.WantNoLocal, cliProperties.ADActiveFlowIndication,
              transactedSessionName,
              cliProperties.FlowReconnectAttempts, cliProperties.FlowReconnectIntervalInMsecs,
              cliProperties.WantReplay, cliProperties.WantReplayFromDate, cliProperties.WantReplayFromMsgId,
              null, null,
              index);

            // Provisioning is removed only after TopicUpdate has unsubscribed the endpoints, the
            // reverse of the add order.
            if (cliProperties.WantProvisionedEndpoints)
            {
              // remove provisioning of durable or non-durable topic endpoints
              bool endpointIsTopic = true;
              clients.EndpointProvisioning(dtes, endpointIsTopic, removeSubscriptions,
                cliProperties.PEAccessType,
                cliProperties.PEMaxMsgSize,
                cliProperties.PEQuota,
                cliProperties.PEPermission,
                cliProperties.PERespectTTL,
                cliProperties.DiscardNotifySender,
                cliProperties.PEMaxMsgRedelivery,
                index);
            }
          }
        }
      }
    }

    /// <summary>
    /// Drives one complete run, with each step needing the previous one. It creates and connects
    /// clients, then either starts queue browsing or opens transacted sessions and adds
    /// subscriptions. After that it starts publishing and cache requests, waits, then removes
    /// subscriptions and commits or rolls back transactions. Finally it disconnects, prints stats,
    /// and disposes the clients. Exceptions propagate to Main, which reports them and exits with
    /// code 1.
    /// </summary>
    private static void RunTraffic(CliOptions cliProperties)
    {
      ClientProperties clientProps = cliProperties.ClientProperties;
      StatsProperties statsProps = cliProperties.StatsProperties;

      Console.WriteLine(DisplayUtils.ClientNameDetails(clientProps));

      // create the clients
      PerfClientCollection clients = new PerfClientCollection(clientProps, statsProps);

      // Stays empty unless transactions are enabled and browsing is off. Entry i holds the
      // subscriber session of client i, which AddSubscriptions, RemoveSubscriptions and the final
      // commit rely on.
      List<string> clientTransactionSessionNames = new List<string>();

      // connect clients
      clients.Connect();

      // Browsing uses only client 0's queue list and first selector. It adds no subscriptions and
      // opens no transacted sessions.
      if (cliProperties.WantQueueBrowsing)
      {
        // perform queue browsing traffic
        if ((cliProperties.GetClientQueueList(0) == null)
          || (cliProperties.GetClientQueueList(0).Count <= 0))
        {
          // Main catches this exception in its general handler, prints it, and exits with code 1.
          throw new ApplicationException("Error setting up queue browsing.  No queues specified.");
        }
        QueueBrowserProperties queueBrowseProperties = new QueueBrowserProperties();
        queueBrowseProperties.QueuesList = cliProperties.GetClientQueueList(0).ToArray();
        queueBrowseProperties.DeleteFrequency = cliProperties.QueueBrowserDeleteFrequency;
        queueBrowseProperties.DeleteBufSize = cliProperties.QueueBrowserDeleteBufferSize;
        queueBrowseProperties.FlowReconnectAttempts = cliProperties.FlowReconnectAttempts;
        queueBrowseProperties.FlowReconnectIntervalInMsecs = cliProperties.FlowReconnectIntervalInMsecs;

        List<string> selectors = cliProperties.GetClientSelectorsList(0);
        if ((selectors != null) && (selectors.Count > 0))
        {
          // Only the first selector is passed to the browser; any others are ignored.
          queueBrowseProperties.Selector = selectors[0];
        }
        clients.StartQueueBrowsing(queueBrowseProperties);

      }
      else
      {
        // perform pub/sub traffic or cache request
        if (cliProperties.ADTransactionSize > 0)
        {
          // create transacted session, which may be shared by client pubs and subs
          for (int client = 0; client < cliProperties.ClientCount; client++)
          {
            // Opens one transacted session per client for its subscriptions. The loop below opens
            // NumPubsPerClient more per client for publishers.
            clientTransactionSessionNames.Add(clients.OpenTransactedSession(client, cliProperties.ADTransactionSize,
              cliProperties.ADTransactionRollbackInterval, cliProperties.ADTransactionIdleTime));
          }

          List<string> publisherTransactedSessionNames = new List<string>();
          for (int client = 0; client < cliProperties.ClientCount; client++)
          {
            for (int pub = 0; pub < clientProps.NumPubsPerClient; pub++)
            {
              // With 2 clients and 3 publishers each, this opens 6 publisher sessions.
              // PublishProperties is reassigned on every outer pass, so after the loop its name
              // list holds all 6 in client-major order: entries 0 to 2 belong to client 0 and 3 to
              // 5 to client 1.
              publisherTransactedSessionNames.Add(clients.OpenTransactedSession(client, cliProperties.ADTransactionSize,
                cliProperties.ADTransactionRollbackInterval, cliProperties.ADTransactionIdleTime));
            }
            cliProperties.PublishProperties.ADTransactionSize = cliProperties.ADTransactionSize;
            cliProperties.PublishProperties.ADTransactionRollbackInterval = cliProperties.ADTransactionRollbackInterval;
            cliProperties.PublishProperties.ADTransactedSessionNameList = publisherTransactedSessionNames.ToArray();
          }
        }

        // setup clients regular, temp endpoints, entsub, or topic endpoints
        AddSubscriptions(cliProperties, clients, clientTransactionSessionNames);

      }

      // start publishing
      if (cliProperties.NumMsgs > 0)
      {
        // Publishing starts only after the subscription setup above. Publishing can also start in
        // browsing mode when NumMsgs > 0.
        clients.StartPublishing(cliProperties.PublishProperties, statsProps);
      }

      // send cache requests
      if (cliProperties.CacheNumRequests > 0)
      {
        clients.StartCacheRequesting(cliProperties.CacheProperties);
      }

      // wait
      if (cliProperties.WantQueueBrowsing)
      {
        // Browsing ends on Ctrl-C or when the collection reports browsing has stopped. Each poll
        // sleeps 100 ms, so a Ctrl-C takes effect within about one interval.
        Console.WriteLine("Queue browsing.  Ctrl-c to exit. ");
        do
        {
          Thread.Sleep(100);
        } while (!shutdownFlag_s && clients.IsQueueBrowsing());
        clients.StopQueueBrowsing();

      }
      else if ((cliProperties.NumMsgs > 0) || (cliProperties.CacheNumRequests > 0))
      {
        Console.WriteLine("Waiting for publishing to complete.  Ctrl-c to exit. ");
        do
        {
          Thread.Sleep(100);
          // The check follows the sleep, so at least one 100 ms interval always passes. The loop
          // ends once both publishing and cache requesting have finished, or on Ctrl-C. Both Stop
          // calls run either way.
          if ((!clients.IsPublishing()) && (!clients.IsCacheRequesting()))
          {
            break;
          }
        } while (!shutdownFlag_s);
        clients.StopPublishing();
        clients.StopCacheRequesting();
      }
      else
      {
        // just want to receive stuff
        Console.WriteLine("Receiving messages.  Ctrl-c to exit. ");
        do
        {
          // With nothing to send, the run only receives until Ctrl-C or until the collection
          // reports it is no longer connected.
          Thread.Sleep(100);
        } while (!shutdownFlag_s && clients.IsConnected());
      }
      Console.WriteLine("");

      // indicate client disconnecting
      if (!shutdownFlag_s && clients.IsConnected())
      {
        // The end delay applies only when the run finished by itself and the clients are still
        // connected; a Ctrl-C skips it. It is given in seconds, so a value of 3 sleeps 3000 ms. A
        // negative value makes Thread.Sleep throw, which Main reports as a traffic error.
        int endDelay = cliProperties.PublishEndDelay;
        Console.WriteLine("Allow clients to finish receiving. Waiting: {0} seconds", endDelay);
        Thread.Sleep(endDelay * 1000);
      }

      // Removal is skipped in browsing mode, which added no subscriptions, and when the no-remove
      // option is set. It runs before the commit and disconnect below.
      if (!cliProperties.WantQueueBrowsing
        && (!cliProperties.ClientNoSubscriptionRemove))
      {
        // remove queue subscriptions
        RemoveSubscriptions(cliProperties, clients, clientTransactionSessionNames);
      }

      // commit remaining transactions and close transacted session; browsing opened none
      if (cliProperties.ADTransactionSize > 0 && !cliProperties.WantQueueBrowsing)
      {
        for (int client = 0; client < cliProperties.ClientCount; client++)
        {
          // The final transaction of each client is rolled back only when the rollback interval is
          // exactly 1. With an interval of 5, for example, it is committed.
          bool isRollback = (cliProperties.ADTransactionRollbackInterval == 1);
          clients.CommitTransaction(clientTransactionSessionNames[client], isRollback, client);
        }

        // close transacted sessions
        clients.CloseAllTransactedSessions();
      }

      // disconnect
      clients.Disconnect();

      // Stats are printed after Disconnect but before Dispose, while the collection still holds
      // its counters.
      DisplayClientStats(cliProperties, clients);

      // shutdown test clients
      clients.Dispose();

    }

    /// <summary>
    /// Set by ConsoleCtrlCheck and never cleared. It is read by the wait loops and the end-delay
    /// check in RunTraffic, and by the handler itself to detect a second Ctrl-C.
    /// </summary>
    static bool shutdownFlag_s = false;

    /// <summary>
    /// Builds the version report. It covers this tool's name from the first command-line argument,
    /// its product version and build date, and the messaging SDK and native library details from
    /// ContextFactory. It then adds the trace propagation library's product version and the three
    /// serdes libraries. Each serdes library is queried in its own try block, so a failure prints
    /// an ERROR line with the exception text and the remaining sections still appear.
    /// </summary>
    private static string GetVersionStr()
    {
      Version assemblyVersion = new Version();
      // get the cross API version information
      FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
      var assemblyInformationalVersion = fvi.ProductVersion;

      StringBuilder version = new StringBuilder();
      version.AppendLine("");
      version.AppendLine("==================================================");
      // The tool is named by the first element of GetCommandLineArgs, which is the program path
      // rather than a user argument.
      version.AppendFormat("{0} Version Information: \n", Environment.GetCommandLineArgs()[0]);
      version.AppendFormat("\tVersion   : {0} \n", assemblyInformationalVersion);
      version.AppendFormat("\tBuild Date: {0} \n", assemblyVersion.AssemblyBuildDate);
      version.AppendLine("");
      version.AppendLine("");
      version.AppendLine("==================================================");
      version.AppendLine("Dependency Build Information:");
      version.AppendLine("");

      IVersion brarariaMsgVersion = ContextFactory.Instance.GetVersion();
      version.AppendLine("BrarariaSystems.Solclient.Messaging Version Information:");
      version.AppendFormat("\tVersion         : {0}\n", brarariaMsgVersion.AssemblyInformationalVersion);
      version.AppendFormat("\tBuild Date      : {0}\n", brarariaMsgVersion.AssemblyBuildDate);
      version.AppendFormat("\tC API Version   : {0}\n", brarariaMsgVersion.NatvieSolClientVersion);
      version.AppendFormat("\tC API Build Date: {0}\n", brarariaMsgVersion.NativeSolClientBuildDate);
      version.AppendFormat("\tC API Variant   : {0}\n", brarariaMsgVersion.NativeSolClientVariant);
      version.AppendLine("");

      // The trace library is located through a type it defines, and only its product version is
      // printed.
      var trcVersion = FileVersionInfo.GetVersionInfo(typeof(Brararia.Messaging.Trace.Propagation.BrarariaMessageCarrier).Assembly.Location).ProductVersion;
      version.AppendLine("Brararia.Messaging.Trace.Propagation Version Information: ");
      version.AppendFormat("\tVersion : {0} \n", trcVersion);
      version.AppendLine("");

      try
      {
        Brararia.Serdes.Version.IVersionInfo schemaRegCoreVersion = Brararia.SchemaRegistry.Serdes.Core.Version.VersionInfo.GetInfo();
        version.AppendLine("Brararia.SchemaRegistry.Serdes.Core Version Information:");
        version.AppendFormat("\tVersion  : {0}\n", schemaRegCoreVersion.GetVersion());
        version.AppendFormat("\tRevision : {0}\n", schemaRegCoreVersion.GetRevision());
      }
      catch (Exception ex)
      {
        version.AppendFormat("Brararia.SchemaRegistry.Serdes.Core Version Information: ERROR - {0}\n", ex);
      }

      version.AppendLine("");
      try
      {
        Brararia.Serdes.Version.IVersionInfo schemaRegJsonSchemaVersion = Brararia.SchemaRegistry.Serdes.JsonSchema.Version.VersionInfo.GetInfo();
        version.AppendLine("Brararia.SchemaRegistry.Serdes.JsonSchema Version Information:");
        version.AppendFormat("\tVersion  : {0}\n", schemaRegJsonSchemaVersion.GetVersion());
        version.AppendFormat("\tRevision : {0}\n", schemaRegJsonSchemaVersion.GetRevision());
      }
      catch (Exception ex)
      {
        version.AppendFormat("Brararia.SchemaRegistry.Serdes.JsonSchema Version Information: ERROR - {0}\n", ex);
      }

      version.AppendLine("");
      try
      {
        Brararia.Serdes.Version.IVersionInfo schemaRegAvroVersion = Brararia.SchemaRegistry.Serdes.Avro.Version.VersionInfo.GetInfo();
        version.AppendLine("Brararia.SchemaRegistry.Serdes.Avro Version Information:");
        version.AppendFormat("\tVersion  : {0}\n", schemaRegAvroVersion.GetVersion());
        version.AppendFormat("\tRevision : {0}\n", schemaRegAvroVersion.GetRevision());
      }
      catch (Exception ex)
      {
        version.AppendFormat("Brararia.SchemaRegistry.Serdes.Avro Version Information: ERROR - {0}\n", ex);
      }
      version.AppendLine("");
      return version.ToString();
    }

    /// <summary>
    /// Used only by AddSubscriptions, which checks IsInfoEnabled before writing its message.
    /// </summary>
    private static PubSubLog.Logger logger = PubSubLog.LogManager.GetCurrentClassLogger();

  }
}

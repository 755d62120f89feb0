// Stand-in for the message broker the API connects to: one in-process broker per process, started
// by ContextFactory.Init and cleared by ContextFactory.Cleanup, plus the per-session dispatcher
// thread that calls the application's handlers.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace BrarariaSystems.Solclient.Messaging
{
    /// <summary>
    /// The process-wide broker: its contexts and its connected clients by name. Routing state
    /// (subscriptions, endpoints, caches) lives here too, under the same lock.
    /// </summary>
    internal sealed class Broker
    {
        // What this broker offers; compression is off because nothing is sent over a wire.
        internal static readonly IReadOnlyDictionary<CapabilityType, object> Capabilities = new Dictionary<CapabilityType, object>
        {
            [CapabilityType.PUB_GUARANTEED] = true,
            [CapabilityType.SUB_FLOW_GUARANTEED] = true,
            [CapabilityType.TEMP_ENDPOINT] = true,
            [CapabilityType.JNDI] = false,
            [CapabilityType.COMPRESSION] = false,
            [CapabilityType.SUPPORTS_XPE_SUBSCRIPTIONS] = true
        };

        private readonly object sync = new object();
        private readonly List<ContextImpl> contexts = new List<ContextImpl>();
        private readonly Dictionary<string, SessionImpl> clients = new Dictionary<string, SessionImpl>();
        private bool shutDown;

        internal ContextImpl CreateContext()
        {
            lock (sync)
            {
                if (shutDown)
                {
                    throw new OperationErrorException(SDKErrorSubCode.InitNotCalled, 0, "ContextFactory.Cleanup was called");
                }
                ContextImpl context = new ContextImpl(this);
                contexts.Add(context);
                return context;
            }
        }

        internal void Forget(ContextImpl context)
        {
            lock (sync)
            {
                contexts.Remove(context);
            }
        }

        internal void Register(SessionImpl session)
        {
            lock (sync)
            {
                if (!clients.TryAdd(session.ClientName, session))
                {
                    throw new OperationErrorException(SDKErrorSubCode.ClientNameAlreadyInUse, 403, "Client Name Already In Use: " + session.ClientName);
                }
            }
        }

        internal void Unregister(SessionImpl session)
        {
            lock (sync)
            {
                clients.Remove(session.ClientName);
            }
        }

        /// <summary>
        /// Disposes every context; contexts disposing themselves meanwhile take the lock on their own.
        /// </summary>
        internal void Shutdown()
        {
            ContextImpl[] toDispose;
            lock (sync)
            {
                shutDown = true;
                toDispose = contexts.ToArray();
            }
            foreach (ContextImpl context in toDispose)
            {
                context.Dispose();
            }
        }
    }

    /// <summary>
    /// One thread running posted work in order, so a session's handlers are called asynchronously
    /// and never two at once.
    /// </summary>
    internal sealed class Dispatcher : IDisposable
    {
        private readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        private readonly Thread thread;

        internal Dispatcher(string name)
        {
            thread = new Thread(Run) { IsBackground = true, Name = "dispatch " + name };
            thread.Start();
        }

        /// <summary>
        /// Queues work; false once the dispatcher is stopped, so the caller can release what the work
        /// would have handed over.
        /// </summary>
        internal bool Post(Action action)
        {
            try
            {
                work.Add(action);
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        private void Run()
        {
            foreach (Action action in work.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // A failing handler must not stop the calls queued behind it.
                    ContextFactory.Instance.Log(SolLogLevel.Error, "handler threw: " + e);
                }
            }
        }

        /// <summary>
        /// Runs what was posted before, then stops; from a handler it returns at once, since the
        /// thread cannot wait for itself.
        /// </summary>
        public void Dispose()
        {
            work.CompleteAdding();
            if (Thread.CurrentThread != thread)
            {
                thread.Join();
            }
        }
    }
}

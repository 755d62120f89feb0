/*
 * An exception with a fixed message reporting a timed-out queue wait.
 */
using System;
namespace BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Utils {
public class QueueTimeoutException:Exception {
public QueueTimeoutException():base("Queue method timed out on wait.") {
}
}
}

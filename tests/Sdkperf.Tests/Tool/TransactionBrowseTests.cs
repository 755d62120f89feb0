using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;
using static Sdkperf.Tests.Tool.PubSubTests;

namespace Sdkperf.Tests.Tool
{
    /// <summary>
    /// Transactions and queue browsing through the tool as a process. -sop=A only makes the report
    /// print the accepted count: a transacted flow's messages are settled by its commits.
    /// </summary>
    public class TransactionBrowseTests
    {
        private static readonly string[] Transacted = { "-sql=tq", "-pe", "-pql=tq", "-mt=Persistent", "-mn=100", "-mr=2000", "-txs=10", "-sop=A", "-oc" };

        [Fact]
        public void TransactionsOfTheSizeCommitEveryMessageOnce()
        {
            string output = Run(Transacted);

            AssertLine(output, "Total Messages transmitted", "100");
            AssertLine(output, "Total Messages received accross all subscribers", "100");
            AssertLine(output, "  Messages Received Accepted", "100");
            AssertLine(output, "Total Missing Msgs", "0");
            AssertLine(output, "Total Duplicate Msgs", "0");
            AssertLine(output, "Total Redelivered Msgs", "0");
        }

        [Fact]
        public void EveryFifthTransactionIsRolledBackOnBothSides()
        {
            // The publisher rolls back its 5th and 10th transactions, so 80 messages reach the
            // queue; the consumer rolls back its 5th, whose 10 messages come again: 90 received,
            // 80 committed. The consumer's rollback also takes back the message in hand (61), which
            // comes again after 51-60: 11 redelivered, in order. 41-50 are missing, counted twice
            // as the order check winds back to 40, before the gap.
            string output = Run(Transacted.Append("-txr=5").ToArray());

            AssertLine(output, "Total Messages transmitted", "100");
            AssertLine(output, "Total Messages received accross all subscribers", "90");
            AssertLine(output, "  Messages Received Accepted", "80");
            AssertLine(output, "Total Redelivered Msgs", "11");
            AssertLine(output, "Total Missing Msgs", "20");
            AssertLine(output, "    lost", @"\(41-50\)");
            AssertLine(output, "Total Out of Order Msgs", "0");
            AssertLine(output, "Total Duplicate Msgs", "0");
            AssertLine(output, "Total Redelivered Duplicate Msgs", "0");
        }

        [Fact]
        public void BrowsersLeaveTheMessagesInTheQueueUnlessTheyRemoveThem()
        {
            // Client 1 browses the configured queue bq with two browsers in turn while it publishes
            // ten messages there: each browser sees all ten.
            string kept = Browse(20);
            AssertLine(kept, "Total Messages transmitted", "10");
            AssertLine(kept, "Total Messages received accross all subscribers", "20");

            // One browser looks at a message, then the other; every third look is a first one and
            // removes the message before the other browser gets to it: five are seen once, five twice.
            AssertLine(Browse(15, "-qbd=3"), "Total Messages received accross all subscribers", "15");
        }

        /// <summary>
        /// Browses until the dump shows the number of messages expected, then stops the tool.
        /// </summary>
        private static string Browse(int expected, params string[] args)
        {
            using ToolProcess tool = new ToolProcess(new Dictionary<string, string> { ["BROKER_QUEUES"] = "bq" }, null,
                args.Concat(new[] { "-sql=bq,bq", "-qb", "-pql=bq", "-mt=Persistent", "-mn=10", "-mr=1000", "-md" }).ToArray());
            bool browsed = SpinWait.SpinUntil(() => Regex.Matches(tool.Output, "Start Message").Count >= expected, TimeSpan.FromSeconds(60));
            Assert.True(browsed, tool.Output);
            tool.Interrupt();
            Assert.Equal(0, tool.WaitForExit());
            return tool.Output;
        }
    }
}

using System.Collections.Generic;
using BrarariaSystems.Solclient.Messaging;
using BrarariaSystems.Solclient.Messaging.Common;
using Xunit;

namespace Sdkperf.Tests.Messaging
{
    public class InteropMessageTests
    {
        [Fact]
        public void EveryInteropMessageValidatesAfterTheSendCopy()
        {
            IDictionary<int, InteropTest> tests = InteropTest.initTests();
            // No session stamps the copies here, so generated sender timestamps cannot be expected.
            InteropTest.IgnoreGeneratedSendTimestamps = true;
            try
            {
                Assert.Equal(InteropTest.MAX_INTEROP_ID, tests.Count);
                foreach (InteropTest test in tests.Values)
                {
                    using IMessage copy = ((MessageImpl)test.msg).Copy(true);
                    Assert.Equal(test.testNo, InteropTest.validateRecvMsg(copy));
                }
            }
            finally
            {
                InteropTest.IgnoreGeneratedSendTimestamps = false;
                InteropTest.cleanupTests();
            }
        }
    }
}

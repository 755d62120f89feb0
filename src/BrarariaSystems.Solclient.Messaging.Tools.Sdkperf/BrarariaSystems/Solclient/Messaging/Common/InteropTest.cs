/*
 * Builds a catalogue of numbered reference messages and checks received messages against them
 * field by field. Each interopTestN factory creates one message whose first user-data byte is N.
 * initTests finds these factories by reflection, runs them once and keeps the results in the
 * shared Tests dictionary, guarded by a lock and a reference count; cleanupTests lowers that count
 * and disposes the messages when the last user leaves. validateRecvMsg, which needs initTests to
 * have run, reads the number from an incoming message, looks up the reference and compares
 * headers, user properties, send timestamp and payload, throwing ArgumentOutOfRangeException on
 * the first mismatch; the equiv overloads recurse through nested maps and streams.
 * createMessageByNumber builds a fresh message for sending without touching Tests.
 */
namespace BrarariaSystems.Solclient.Messaging.Common
{
  using System;
  using System.Collections.Generic;
  using System.Reflection;
  using System.Text;
  using System.Xml.Serialization;
  using BrarariaSystems.Solclient.Messaging;
  using BrarariaSystems.Solclient.Messaging.SDT;

  /// <summary>
  /// Pairs one reference message with the number it is stored under, while the static members hold
  /// the shared catalogue and all comparison logic.
  /// </summary>
  public class InteropTest
  {
    /// <summary>
    /// Bounds of the numbers accepted by createMessageByNumber; any value outside 1..21 reaches its
    /// default case and throws.
    /// </summary>
    public static readonly int MIN_INTEROP_ID = 1;
    public static readonly int MAX_INTEROP_ID = 21;

    public enum PayloadLocation { XMLContent, BinaryAttachment }
    /// <summary>
    /// Result of GetMessageType; only Other selects the raw byte comparison in validateRecvMsg.
    /// </summary>
    public enum MessageType { Map, Stream, Text, Other }

    /// <summary>
    /// When true, a reference timestamp of -1 accepts any received timestamp, including -1, instead
    /// of requiring a generated one within maxDiff of the local clock.
    /// </summary>
    public static bool IgnoreGeneratedSendTimestamps = false;
    /// <summary>
    /// Type searched by initTests for factory methods, whose names must be interopTest followed by
    /// a decimal number.
    /// </summary>
    public static Type InteropTestType = typeof(InteropTest);
    /// <summary>
    /// Catalogue keyed by test number; null until the first initTests call, and emptied rather than
    /// set to null when cleanupTests releases the last reference.
    /// </summary>
    public static IDictionary<int, InteropTest> Tests = null;
    /// <summary>
    /// Number of initTests calls not yet matched by cleanupTests; read and changed only while
    /// INIT_LOCK is held.
    /// </summary>
    private static int TESTS_INIT_REF_COUNT = 0;
    private static object INIT_LOCK = new object();

    /// <summary>
    /// Reference message; while the test sits in Tests, the final cleanupTests call disposes it.
    /// </summary>
    public IMessage msg;
    /// <summary>
    /// Set by initTests from the method-name suffix; the factories themselves only write the number
    /// into UserData.
    /// </summary>
    public int testNo;

    /// <summary>
    /// Releases one reference taken by initTests. A call made while the count is already zero
    /// returns without change, so extra calls cannot drive the count negative.
    /// </summary>
    public static void cleanupTests()
    {
      lock (INIT_LOCK)
      {
        if (TESTS_INIT_REF_COUNT == 0)
        {
          // Tests were never initialized
          return;
        }
        
        // With one reference left, every stored message is disposed and the dictionary emptied
        // before the count drops to zero. The same dictionary object stays in Tests, so callers
        // that kept the earlier return value now see it empty.
        if (TESTS_INIT_REF_COUNT == 1 && Tests != null)
        {
          // This is the last "user", so release messages
          foreach(InteropTest test in Tests.Values)
          {
            test.msg.Dispose();
          }
          Tests.Clear();
        }
        TESTS_INIT_REF_COUNT--;
      }
    }

    /// <summary>
    /// Takes a reference and returns the shared catalogue; only the call that raises the count from
    /// zero to one builds it, so later callers receive the same dictionary.
    /// </summary>
    public static IDictionary<int, InteropTest> initTests()
    {
      lock (INIT_LOCK)
      {
        TESTS_INIT_REF_COUNT++;

        if (TESTS_INIT_REF_COUNT == 1)
        {
          // This is the first user, so initialize the tests
          int prefixLength = "interopTest".Length;
          // Filled locally and assigned to Tests after the loop, so a rebuild replaces the
          // dictionary emptied by an earlier cleanupTests.
          IDictionary<int, InteropTest> tests = new Dictionary<int, InteropTest>();
          try
          {
            // Run through all tests until we find an error
            foreach (var method in InteropTestType.GetMethods())
              {
                // Only the name prefix is checked, so every public method starting with
                // interopTest is invoked, including 5, 10, 16, 17, 20 and 21, which
                // createMessageByNumber maps to null.
                if (method.Name.StartsWith("interopTest"))
                {
                  // Run the test
                  InteropTest test = (InteropTest)method.Invoke(InteropTestType, null);
                  // The suffix gives the key: interopTest12 yields Substring(11) = "12" and testNo
                  // 12. A suffix that is not a number makes Convert throw, and a repeated number
                  // makes Add throw; both end in the catch below.
                  test.testNo = Convert.ToInt32(method.Name.Substring(prefixLength));
                  // Store the test
                  tests.Add(test.testNo, test);
                }
              }
          }
          catch (Exception e)
          {
            // Any failure stops the loop, and the tests added so far are still published, so the
            // catalogue can be partial; since GetMethods returns methods in no fixed order, which
            // tests are missing is not predictable.
            Console.Error.WriteLine(e.StackTrace);
          }      
          Tests = tests;    
        }
        return Tests;
      }
    }

    /// <summary>
    /// A map container wins over a stream; a message with neither counts as Text only when
    /// SDTUtils.GetText returns non-null, and everything else is Other.
    /// </summary>
    private static MessageType GetMessageType(IMessage message)
    {
      // Get the message type
      // Need to know if it is text, map or stream
      ISDTContainer container = SDTUtils.GetContainer(message);
      if (container is IMapContainer)
      {
        return MessageType.Map;
      }
      else if (container is IStreamContainer)
      {
        return MessageType.Stream;
      }
      else if (SDTUtils.GetText(message) != null)
      {
        return MessageType.Text;
      }
      return MessageType.Other;
    }

    /// <summary>
    /// Text, Map and Stream count as structured; Other sends validateRecvMsg to the XML or
    /// attachment byte comparison.
    /// </summary>
    private static bool IsStructuredMessage(MessageType type)
    {
      switch(type)
      {
        case MessageType.Text:
          return true;
        case MessageType.Map:
          return true;
        case MessageType.Stream:
          return true;
        default:
          return false;
      }
    }

    // If valid, returns the interop test number that was received
    // Otherwise throws an exception
    public static int validateRecvMsg(IMessage msg)
    {
      // A null message is reported as test 0, which lies outside MIN_INTEROP_ID..MAX_INTEROP_ID,
      // instead of throwing.
      if (msg == null)
      {
        return 0;
      }
      InteropTest test = null;

      // The first user-data byte is the number the factories wrote; any further bytes are ignored.
      byte[] userData = msg.UserData;
      if ((userData == null) || (userData.Length == 0))
      {
        throw new ArgumentOutOfRangeException("no test number specified in user data");
      }
      try
      {
        // The byte widens to an int key, so a byte of 12 looks up test 12; a number missing from a
        // partial catalogue also lands in the catch.
        test = Tests[userData[0]];
      }
      catch (KeyNotFoundException)
      {
        throw new ArgumentOutOfRangeException("unknown test number specified - " + userData[0]);
      }

      // These tests are invalid for receiving
      if ((test.testNo == 20) || (test.testNo == 21))
      {
        // Returning here counts the message as valid for these numbers without checking any header
        // or payload.
        return test.testNo;
      }

      // Test all the values in the 0 payload message
      testValues(test.msg.ApplicationMessageId, msg.ApplicationMessageId, test.testNo, "App Message IDs don't match");
      testValues(test.msg.ApplicationMessageType, msg.ApplicationMessageType, test.testNo, "App Message Types don't match");
      testValues(test.msg.CorrelationId, msg.CorrelationId, test.testNo, "Correlation IDs don't match");
      // User property maps go through equiv, so field order does not matter, only names and
      // values.
      testMapValues(test.msg.UserPropertyMap, msg.UserPropertyMap, test.testNo, "User Properties don't match");
      testValues(test.msg.ReplyTo, msg.ReplyTo, test.testNo, "ReplyTos don't match");
      testValues(test.msg.SenderId, msg.SenderId, test.testNo, "Sender IDs don't match");
      // The timestamp has its own rule because a reference value of -1 means the sender must
      // generate one.
      testSendTimestamps(test.msg.SenderTimestamp, msg.SenderTimestamp, test.testNo, "Send Timestamps don't match");
      testValues(test.msg.SequenceNumber, msg.SequenceNumber, test.testNo, "Sequence Numbers don't match");

      // Structured-ness is checked first, so a map against a raw attachment fails here, while a
      // map against a stream passes this and fails the exact type check next.
      testValues(IsStructuredMessage(GetMessageType(test.msg)), IsStructuredMessage(GetMessageType(msg)), test.testNo, "Are Structured Messages don't match");
      testValues(GetMessageType(test.msg), GetMessageType(msg), test.testNo, "Message Types don't match");

      // After the two checks above the sent and received types are equal, so the received type
      // alone selects the payload comparison.
      MessageType type = GetMessageType(msg);
      if (IsStructuredMessage(type))
      {
        if (type == MessageType.Map)
        {
          testMapValues(SDTUtils.GetContainer(test.msg) as IMapContainer, SDTUtils.GetContainer(msg) as IMapContainer, test.testNo, "Map Payloads don't match");
        }
        else if (type == MessageType.Stream)
        {
          testStreamValues(SDTUtils.GetContainer(test.msg) as IStreamContainer, SDTUtils.GetContainer(msg) as IStreamContainer, test.testNo, "Stream Payloads don't match");
        }
        else if (type == MessageType.Text)
        {
          testValues(SDTUtils.GetText(test.msg), SDTUtils.GetText(msg), test.testNo, "Text Payloads don't match");
        }
        else
        {
          // Reached only if IsStructuredMessage accepts a type not handled by the three branches
          // above.
          throw new ArgumentOutOfRangeException(getErrorStr(test.testNo, "Unknown structured message type"));
        }
      }
      else
      {
        // XML content takes precedence over the attachment; if the received message has neither,
        // the payload is not compared.
        if (msg.XmlContent != null)
        {
          testByteArrayValues(test.msg.XmlContent, msg.XmlContent, test.testNo, "Unstructured Payloads don't match");
        }
        else if (msg.BinaryAttachment != null)
        {
          testByteArrayValues(test.msg.BinaryAttachment, msg.BinaryAttachment, test.testNo, "Unstructured Payloads don't match");
        }
      }

      return test.testNo;
    }

    /// <summary>
    /// Builds a new message for sending; numbers 5, 10, 16, 17, 20 and 21 give null. Each call runs
    /// a factory afresh, so the result is separate from the messages in Tests and cleanupTests does
    /// not dispose it.
    /// </summary>
    public static IMessage createMessageByNumber(int msgId)
    {
      InteropTest test = null;
      switch (msgId)
      {
        case 1:
          test = interopTest1();
          break;
        case 2:
          test = interopTest2();
          break;
        case 3:
          test = interopTest3();
          break;
        case 4:
          test = interopTest4();
          break;
        case 5:
          test = null;
          break;
        case 6:
          test = interopTest6();
          break;
        case 7:
          test = interopTest7();
          break;
        case 8:
          test = interopTest8();
          break;
        case 9:
          test = interopTest9();
          break;
        case 10:
          test = null;
          break;
        case 11:
          test = interopTest11();
          break;
        case 12:
          test = interopTest12();
          break;
        case 13:
          test = interopTest13();
          break;
        case 14:
          test = interopTest14();
          break;
        case 15:
          test = interopTest15();
          break;
        case 16:
          test = null;
          break;
        case 17:
          test = null;
          break;
        case 18:
          test = interopTest18();
          break;
        case 19:
          test = interopTest19();
          break;
        case 20:
          test = null;
          break;
        case 21:
          test = null;
          break;
        default:
          throw new ArgumentOutOfRangeException("Unexpected msgId: " + msgId);
      }

      return createMessage(test);
    }

    /// <summary>
    /// Returns the test's own message object, or null for a null test.
    /// </summary>
    public static IMessage createMessage(InteropTest test)
    {
      if (test != null)
      {
        return test.msg;
      }
      return null;
    }

    /// <summary>
    /// Compares with object.Equals after boxing, so two boxed longs must hold the same value and
    /// type to match. Two nulls pass; null against non-null throws either way, and a null renders
    /// as empty text, e.g. "(Expected=, Received=abc)".
    /// </summary>
    public static void testValues(object expected, object received, int testNumber, string errorStr)
    {
      if (expected == null)
      {
        if (received != null)
        {
          throw new ArgumentOutOfRangeException(getErrorStr(testNumber, errorStr + " (Expected=" + expected + ", Received=" + received + ")"));
        }
      }
      else
      {
        if (received == null)
        {
          throw new ArgumentOutOfRangeException(getErrorStr(testNumber, errorStr + " (Expected=" + expected + ", Received=" + received + ")"));
        }
        else if (!expected.Equals(received))
        {
          throw new ArgumentOutOfRangeException(getErrorStr(testNumber, errorStr + " (Expected=" + expected + ", Received=" + received + ")"));
        }
      }
    }

    /// <summary>
    /// 365 × 24 × 3,600 × 1,000 = 31,536,000,000, the widest gap tolerated between the local clock
    /// and a generated send timestamp.
    /// </summary>
    private static long maxDiff = 31536000000L; // 365-day diff in millisec  

    public static void testSendTimestamps(long expected, long received, int testNumber, string errorStr)
    {
      // A reference of -1 demands a generated timestamp: -1 on receipt throws, and any other value
      // must lie within maxDiff of local UTC time unless IgnoreGeneratedSendTimestamps is set.
      if (expected == -1)
      {
        if (!IgnoreGeneratedSendTimestamps)
        {
          if (received == -1)
          {
            throw new ArgumentOutOfRangeException(getErrorStr(testNumber, errorStr + " (Expected=GENERATED, Received=null)"));
          }
          else
          {
            // Return the current system time in ms and ignore the clock time from the sending
            // system.  If the clocks are off by more than 1y, complain.
            long currentTime = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalMilliseconds;
            // Example: a received value 40,000,000,000 ms behind local time exceeds maxDiff and
            // throws, while one 1,000 ms ahead passes.
            if (Math.Abs(currentTime - received) > maxDiff)
            {
                throw new ArgumentOutOfRangeException(getErrorStr(testNumber, errorStr + " (Current=" + currentTime + ", Received=" + received + ")"));
              }
            }
        }
      }
      else
      {
        // Any explicit reference must be echoed exactly, and -1 on receipt always fails it.
        if (received == -1)
        {
          throw new ArgumentOutOfRangeException(getErrorStr(testNumber, errorStr + " (Expected=" + expected + ", Received=" + received + ")"));
        }
        else if (expected != received)
        {
          throw new ArgumentOutOfRangeException(getErrorStr(testNumber, errorStr + " (Expected=" + expected + ", Received=" + received + ")"));
        }
      }
    }

    /// <summary>
    /// Same null rules as testValues, with contents compared by equiv, which moves the cursors of
    /// both maps.
    /// </summary>
    public static void testMapValues(IMapContainer expected, IMapContainer received, int testNumber, string errorStr)
    {
      if (expected == null)
      {
        if (received != null)
        {
          throw new ArgumentOutOfRangeException(getErrorStr(testNumber, errorStr + " (Expected=" + expected + ", Received=" + received + ")"));
        }
      }
      else
      {
        if (received == null)
        {
          throw new ArgumentOutOfRangeException(getErrorStr(testNumber, errorStr + " (Expected=" + expected + ", Received=" + received + ")"));
        }
        else if (!equiv(expected, received))
        {
          throw new ArgumentOutOfRangeException(getErrorStr(testNumber, errorStr + " (Expected=" + expected + ", Received=" + received + ")"));
        }
      }
    }

    /// <summary>
    /// Stream counterpart of testMapValues; equiv requires the same fields in the same positions.
    /// </summary>
    public static void testStreamValues(IStreamContainer expected, IStreamContainer received, int testNumber, string errorStr)
    {
      if (expected == null)
      {
        if (received != null)
        {
          throw new ArgumentOutOfRangeException(getErrorStr(testNumber, errorStr + " (Expected=" + expected + ", Received=" + received + ")"));
        }
      }
      else
      {
        if (received == null)
        {
          throw new ArgumentOutOfRangeException(getErrorStr(testNumber, errorStr + " (Expected=" + expected + ", Received=" + received + ")"));
        }
        else if (!equiv(expected, received))
        {
          throw new ArgumentOutOfRangeException(getErrorStr(testNumber, errorStr + " (Expected=" + expected + ", Received=" + received + ")"));
        }
      }
    }

    /// <summary>
    /// The expected side may be a byte array or a string; a string is UTF-8 encoded first, so
    /// expected "ab" matches received {97, 98}. Any other expected type throws even when its bytes
    /// would match.
    /// </summary>
    public static void testByteArrayValues(object expected, byte[] received, int testNumber, string errorStr)
    {
      if (expected == null)
      {
        if (received != null)
        {
          throw new ArgumentOutOfRangeException(getErrorStr(testNumber, errorStr + " (Expected=" + expected + ", Received=" + received + ")"));
        }
      }
      else
      {
        if (received == null)
        {
          throw new ArgumentOutOfRangeException(getErrorStr(testNumber, errorStr + " (Expected=" + expected + ", Received=" + received + ")"));
        }
        else if (expected is byte[])
        {
          testBytes((byte[])expected, received, testNumber, errorStr);
        }
        else if (expected is string)
        {
          byte[] bytes = UTF8Encoding.UTF8.GetBytes((string)expected);
          testBytes(bytes, received, testNumber, errorStr);
        }
        else
        {
          throw new ArgumentOutOfRangeException(getErrorStr(testNumber, errorStr + " (Expected=" + expected + ", Received=" + received + ")"));
        }
      }
    }

    /// <summary>
    /// Both arrays must be non-null; testByteArrayValues checks that before calling. Length is
    /// compared first, so {1, 2} against {1, 2, 3} fails without reading bytes.
    /// </summary>
    public static void testBytes(byte[] expected, byte[] received, int testNumber, string errorStr)
    {
      if (expected.Length != received.Length)
      {
        throw new ArgumentOutOfRangeException(getErrorStr(testNumber, errorStr + " (Expected=" + expected + ", Received=" + received + ")"));
      }
      else
      {
        for (int i = 0; i < expected.Length; i++)
        {
          if (expected[i] != received[i])
          {
            throw new ArgumentOutOfRangeException(getErrorStr(testNumber, errorStr + " (Expected=" + expected + ", Received=" + received + ")"));
          }
        }
      }
    }

    /// <summary>
    /// Prefix for comparison failures: test 12 with "Map Payloads don't match" gives "Test 12 - Map
    /// Payloads don't match".
    /// </summary>
    public static string getErrorStr(int testNumber, string errorStr)
    {
      return "Test " + testNumber + " - " + errorStr;
    }

    /// <summary>
    /// Two nulls are equivalent and one null is not. Otherwise both maps are walked once to count
    /// fields and rewound, and if the counts agree each field of map2 is looked up by name in map1
    /// and compared with the field overload.
    /// </summary>
    public static bool equiv(IMapContainer map1, IMapContainer map2)
    {
      if (map1 == null)
      {
        return map2 == null;
      }
      else
      {
        if (map2 == null)
        {
          return false;
        }
      }
      // Rewinding first makes each count start at the first field, whatever position an earlier
      // read left.
      map1.Rewind();
      map2.Rewind();

      // Count the elements in map1
      int numFields1 = 0;
      while (map1.HasNext())
      {
        map1.GetNext();
        numFields1++;
      }
      map1.Rewind();

      // Count the elements in map2
      int numFields2 = 0;
      while (map2.HasNext())
      {
        map2.GetNext();
        numFields2++;
      }
      map2.Rewind();

      // Map counts are not equal
      if (numFields1 != numFields2)
      {
        return false;
      }

      // Map counts are the same and we have rewinded containers, so loop through and compare
      while (map2.HasNext())
      {
        // Fields are matched by name through GetField, so maps holding the same fields in
        // different orders compare equal. map2 is not rewound after this loop, so its cursor ends
        // at its end.
        KeyValuePair<string, ISDTField> pair = map2.GetNext();
        ISDTField field2 = map1.GetField(pair.Key);
        if (!equiv(pair.Value, field2))
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Dispatches on field1.Type alone; field2's type is never compared, so values of different SDT
    /// types can still match.
    /// </summary>
    public static bool equiv(ISDTField field1, ISDTField field2)
    {
      if (field1 == null && field2 == null)
      {
        return true;
      }
      else if (field1 == null && field2 != null)
      {
        return false;
      }
      else if (field1 != null && field2 == null)
      {
        return false;
      }
      if (field1.Type == SDTFieldType.MAP)
      {
        // Nested containers recurse into the map and stream overloads, which handle nulls and
        // rewind the containers themselves.
        return equiv((IMapContainer)field1.Value, (IMapContainer)field2.Value);
      }
      else if (field1.Type == SDTFieldType.STREAM)
      {
        return equiv((IStreamContainer)field1.Value, (IStreamContainer)field2.Value);
      }
      else if (field1.Type == SDTFieldType.NULL)
      {
        // Once field1 is NULL the result is true whatever field2 holds, provided field2 itself is
        // not null.
        return true;
      }
      else if (field1.Type == SDTFieldType.DESTINATION)
      {
        // Destinations and strings both rely on the value's own Equals.
        return field1.Value.Equals(field2.Value);
      }
      else if (field1.Type == SDTFieldType.STRING)
      {
        return field1.Value.Equals(field2.Value);
      }
      else if (field1.Type == SDTFieldType.FLOAT || field1.Type == SDTFieldType.DOUBLE)
      {
        // Float and double are widened to double and compared exactly, so a float 3.14159f only
        // matches another float of that value, not the double 3.14159. double.Equals treats NaN as
        // equal to NaN, unlike ==.
        double val1 = System.Convert.ToDouble(field1.Value);
        double val2 = System.Convert.ToDouble(field2.Value);
        return val1.Equals(val2);
      }
      else if (field1.Type == SDTFieldType.BYTEARRAY)
      {
        // Compared by length, then byte by byte; an empty array matches only another empty one.
        byte[] val1 = (byte[])field1.Value;
        byte[] val2 = (byte[])field2.Value;
        if (val1.Length != val2.Length)
        {
          return false;
        }
        for (int index = 0; index < val1.Length; index++)
        {
          if (val1[index] != val2[index])
          {
            return false;
          }
        }
        return true;
      }
      else
      {
        // Every remaining type, including bool, char and all integer widths, is converted to long:
        // true becomes 1, 'R' becomes 82, and a UInt8 42 equals an Int64 42. Convert.ToInt64
        // throws OverflowException for a ulong above long.MaxValue.
        long val1 = Convert.ToInt64(field1.Value);
        long val2 = Convert.ToInt64(field2.Value);
        return val1.Equals(val2);
      }
    }

    /// <summary>
    /// Like the map overload but positional: with equal counts both streams are stepped together
    /// and compared field by field, so {1, 2} and {2, 1} differ.
    /// </summary>
    public static bool equiv(IStreamContainer stream1, IStreamContainer stream2)
    {
      if (stream1 == null)
      {
        return stream2 == null;
      }
      else
      {
        if (stream2 == null)
        {
          return false;
        }
      }
      stream1.Rewind();
      stream2.Rewind();

      // Count the elements in stream1
      int numFields1 = 0;
      while (stream1.HasNext())
      {
        stream1.GetNext();
        numFields1++;
      }
      stream1.Rewind();

      // Count the elements in stream2
      int numFields2 = 0;
      while (stream2.HasNext())
      {
        stream2.GetNext();
        numFields2++;
      }
      stream2.Rewind();

      // Stream counts are not equal
      if (numFields1 != numFields2)
      {
        return false;
      }

      stream1.Rewind();
      stream2.Rewind();

      // Stream counts are the same and we have rewinded containers, so loop through and compare
      while (stream1.HasNext())
      {
        ISDTField field1 = stream1.GetNext();
        ISDTField field2 = stream2.GetNext();
        if (!equiv(field1, field2))
        {
          return false;
        }
      }
      // A successful comparison leaves both streams rewound; an early false return leaves them
      // part-way through.
      stream1.Rewind();
      stream2.Rewind();
      return true;
    }

    /// <summary>
    /// Reference 1: a map payload with zero fields, and UserData as the only header set.
    /// </summary>
    public static InteropTest interopTest1()
    {
      InteropTest test = new InteropTest();
      IMessage msg = ContextFactory.Instance.CreateMessage();
      // This byte must equal the number in the method name, since initTests keys by the name and
      // validateRecvMsg looks up by the byte.
      msg.UserData = new byte[] { 1 };
      // Create an empty map
      IMapContainer map = SDTUtils.CreateMap(msg, 0);
      // No fields are added before Close, so the reference payload is a map with zero fields.
      map.Close();
      // Clear the binary attachment to empty the payload
      msg.BinaryAttachment = null;
      test.msg = msg;
      return test;
    }

    public static InteropTest interopTest2()
    {
      InteropTest test = new InteropTest();
      IMessage msg = ContextFactory.Instance.CreateMessage();
      msg.UserData = new byte[] { 2 };
      // Create an empty stream
      IStreamContainer stream = SDTUtils.CreateStream(msg, 0);
      // Stream counterpart of test 1: a stream payload with zero fields.
      stream.Close();
      // Clear the binary attachment to empty the payload
      msg.BinaryAttachment = null;
      test.msg = msg;
      return test;
    }

    public static InteropTest interopTest3()
    {
      InteropTest test = new InteropTest();
      IMessage msg = ContextFactory.Instance.CreateMessage();
      msg.UserData = new byte[] { 3 };
      // An empty text payload; the received message counts as Text if GetText returns non-null,
      // even when the text is empty.
      SDTUtils.SetText(msg, "");
      // Clear the binary attachment to empty the payload
      msg.BinaryAttachment = null;
      test.msg = msg;
      return test;
    }

    public static InteropTest interopTest4()
    {
      InteropTest test = new InteropTest();
      IMessage msg = ContextFactory.Instance.CreateMessage();
      msg.UserData = new byte[] { 4 };
      // Milliseconds from year 1 to the Unix epoch; subtracting it from setTime gives milliseconds
      // since the epoch, the scale testSendTimestamps measures against.
      long offset = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc).Ticks / TimeSpan.TicksPerMillisecond;
      long setTime = new DateTime(1981, 12, 2, 0, 0, 0, System.DateTimeKind.Utc).Ticks / TimeSpan.TicksPerMillisecond;
      // An explicit value other than -1, so testSendTimestamps requires an exact match.
      msg.SenderTimestamp = setTime-offset;
      test.msg = msg;
      return test;
    }

    /// <summary>
    /// Header-free message with XML content cleared; initTests still stores it even though
    /// createMessageByNumber returns null for 5.
    /// </summary>
    public static InteropTest interopTest5()
    {
      InteropTest test = new InteropTest();
      IMessage msg = ContextFactory.Instance.CreateMessage();
      msg.UserData = new byte[] { 5 };
      msg.XmlContent = null;
      test.msg = msg;
      return test;
    }

    public static InteropTest interopTest6()
    {
      InteropTest test = new InteropTest();
      IMessage msg = ContextFactory.Instance.CreateMessage();
      msg.UserData = new byte[] { 6 };
      // Headers are set to empty strings rather than left unset; testValues needs the receiver to
      // report empty strings too, since "" and null differ.
      msg.ApplicationMessageId = "";
      msg.ApplicationMessageType = "";
      msg.CorrelationId = "";
      msg.SenderId = "";
      // An empty user property map, compared by testMapValues against the received one.
      msg.CreateUserPropertyMap().Close();
      SDTUtils.CreateMap(msg, 0).Close();
      test.msg = msg;
      return test;
    }

    public static InteropTest interopTest7()
    {
      InteropTest test = new InteropTest();
      IMessage msg = ContextFactory.Instance.CreateMessage();
      msg.UserData = new byte[] { 7 };
      msg.ApplicationMessageId = "";
      msg.ApplicationMessageType = "";
      msg.CorrelationId = "";
      msg.SenderId = "";
      // Same headers as test 6 with an empty stream payload instead of a map.
      SDTUtils.CreateStream(msg, 0).Close();
      msg.CreateUserPropertyMap().Close();
      test.msg = msg;
      return test;
    }

    public static InteropTest interopTest8()
    {
      InteropTest test = new InteropTest();
      IMessage msg = ContextFactory.Instance.CreateMessage();
      msg.UserData = new byte[] { 8 };
      msg.ApplicationMessageId = "";
      msg.ApplicationMessageType = "";
      msg.CorrelationId = "";
      msg.SenderId = "";
      // Same headers again, with an empty text payload.
      SDTUtils.SetText(msg, "");
      msg.CreateUserPropertyMap().Close();
      test.msg = msg;
      return test;
    }

    public static InteropTest interopTest9()
    {
      InteropTest test = new InteropTest();
      IMessage msg = ContextFactory.Instance.CreateMessage();
      msg.UserData = new byte[] { 9 };
      msg.ApplicationMessageId = "";
      msg.ApplicationMessageType = "";
      msg.CorrelationId = "";
      msg.SenderId = "";
      msg.CreateUserPropertyMap().Close();
      // Headers only, with the binary attachment cleared.
      msg.BinaryAttachment = null;
      test.msg = msg;
      return test;
    }

    public static InteropTest interopTest10()
    {
      InteropTest test = new InteropTest();
      IMessage msg = ContextFactory.Instance.CreateMessage();
      msg.UserData = new byte[] { 10 };
      msg.ApplicationMessageId = "";
      msg.ApplicationMessageType = "";
      msg.CorrelationId = "";
      msg.SenderId = "";
      msg.CreateUserPropertyMap().Close();
      // Counterpart of test 9 that clears XML content instead; reached only through initTests.
      msg.XmlContent = null;
      test.msg = msg;
      return test;
    }

    public static InteropTest interopTest11()
    {
      InteropTest test = new InteropTest();
      IMessage msg = ContextFactory.Instance.CreateMessage();
      msg.UserData = new byte[] { 11 };
      // Every header gets a non-empty value, and 123456789 is an explicit timestamp that must be
      // echoed exactly.
      msg.ApplicationMessageId = "myAppMsgID";
      msg.ApplicationMessageType = "myAppMsgType";
      msg.CorrelationId = "myCorrelationID";
      msg.ReplyTo = ContextFactory.Instance.CreateTopic("mytopic");
      msg.SenderId = "mySenderID";
      msg.SenderTimestamp = 123456789;
      msg.SequenceNumber = 7777777;
      msg.CreateUserPropertyMap().Close();
      SDTUtils.CreateMap(msg, 0).Close();
      test.msg = msg;
      return test;
    }

    public static InteropTest interopTest12()
    {
      InteropTest test = new InteropTest();
      IMessage msg = ContextFactory.Instance.CreateMessage();
      msg.UserData = new byte[] { 12 };
      msg.ApplicationMessageId = "myAppMsgID";
      msg.ApplicationMessageType = "myAppMsgType";
      msg.CorrelationId = "myCorrelationID";
      msg.ReplyTo = ContextFactory.Instance.CreateTopic("mytopic");
      msg.SenderId = "mySenderID";
      msg.SenderTimestamp = 123456789;
      msg.SequenceNumber = 7777777;
      IMapContainer userProps = msg.CreateUserPropertyMap();
      // 255 is the top of the UInt8 range; equiv compares it after conversion to long.
      userProps.AddUInt8("propfield", 255);
      userProps.Close();
      IMapContainer map = SDTUtils.CreateMap(msg, 0);
      // A single char field, which equiv compares as its code 88.
      map.AddChar("payloadfield", 'X');
      map.Close();
      test.msg = msg;
      return test;
    }

    public static InteropTest interopTest13()
    {
      InteropTest test = new InteropTest();
      IMessage msg = ContextFactory.Instance.CreateMessage();
      msg.UserData = new byte[] { 13 };
      msg.ApplicationMessageId = "myAppMsgID";
      msg.ApplicationMessageType = "myAppMsgType";
      msg.CorrelationId = "myCorrelationID";
      msg.ReplyTo = ContextFactory.Instance.CreateTopic("mytopic");
      msg.SenderId = "mySenderID";
      msg.SenderTimestamp = 123456789;
      msg.SequenceNumber = 7777777;
      IMapContainer userProps = msg.CreateUserPropertyMap();
      userProps.AddNull("propfield");
      userProps.Close();
      IStreamContainer stream = SDTUtils.CreateStream(msg, 0);
      // A zero-length byte array and then a null; stream equiv compares them in that order.
      stream.AddByteArray(new byte[] { });
      stream.AddNull();
      stream.Close();
      test.msg = msg;
      return test;
    }

    public static InteropTest interopTest14()
    {
      InteropTest test = new InteropTest();
      IMessage msg = ContextFactory.Instance.CreateMessage();
      msg.UserData = new byte[] { 14 };
      msg.ApplicationMessageId = "myAppMsgID";
      msg.ApplicationMessageType = "myAppMsgType";
      msg.CorrelationId = "myCorrelationID";
      msg.ReplyTo = ContextFactory.Instance.CreateTopic("mytopic");
      msg.SenderId = "mySenderID";
      msg.SenderTimestamp = 123456789;
      msg.SequenceNumber = 7777777;
      IMapContainer userProps = msg.CreateUserPropertyMap();
      userProps.AddInt64("propfield", 123);
      userProps.Close();
      StringBuilder buffer = new StringBuilder();
      // Characters 1 through 127, 127 in all; code 0 is left out.
      for (int i = 1; i < 128; i++)
      {
        buffer.Append((char)i);
      }
      SDTUtils.SetText(msg, buffer.ToString());
      test.msg = msg;
        return test;
    }

    public static InteropTest interopTest15()
    {
      InteropTest test = new InteropTest();
      IMessage msg = ContextFactory.Instance.CreateMessage();
      msg.UserData = new byte[] { 15 };
      msg.ApplicationMessageId = "myAppMsgID";
      msg.ApplicationMessageType = "myAppMsgType";
      msg.CorrelationId = "myCorrelationID";
      msg.ReplyTo = ContextFactory.Instance.CreateTopic("mytopic");
      msg.SenderId = "mySenderID";
      msg.SenderTimestamp = 123456789;
      msg.SequenceNumber = 7777777;
      msg.CreateUserPropertyMap().Close();
      // With no structured payload, the received attachment is compared byte by byte against these
      // three bytes.
      msg.BinaryAttachment = new byte[] { 1, 2, 3 };
      test.msg = msg;
      return test;
    }

    public static InteropTest interopTest16()
    {
      InteropTest test = new InteropTest();
      IMessage msg = ContextFactory.Instance.CreateMessage();
      msg.UserData = new byte[] { 16 };
      msg.ApplicationMessageId = "myAppMsgID";
      msg.ApplicationMessageType = "myAppMsgType";
      msg.CorrelationId = "myCorrelationID";
      msg.ReplyTo = ContextFactory.Instance.CreateTopic("mytopic");
      msg.SenderId = "mySenderID";
      msg.SenderTimestamp = 123456789;
      msg.SequenceNumber = 7777777;
      msg.CreateUserPropertyMap().Close();

      
      // XML payload as UTF-8 bytes; validateRecvMsg compares it only when the received message
      // also carries XML content.
      msg.XmlContent = UTF8Encoding.UTF8.GetBytes("<test></test>");
      test.msg = msg;
      return test;
    }

    public static InteropTest interopTest17()
    {
      InteropTest test = new InteropTest();
      IMessage msg = ContextFactory.Instance.CreateMessage();
      msg.UserData = new byte[] { 17 };
      msg.ApplicationMessageId = "myAppMsgID";
      msg.ApplicationMessageType = "myAppMsgType";
      msg.CorrelationId = "myCorrelationID";
      msg.ReplyTo = ContextFactory.Instance.CreateTopic("mytopic");
      msg.SenderId = "mySenderID";
      msg.SenderTimestamp = 123456789;
      msg.SequenceNumber = 7777777;
      msg.CreateUserPropertyMap().Close();
      // Same content as test 15 under number 17; createMessageByNumber returns null for 17.
      msg.BinaryAttachment = new byte [] {1,2,3};
      test.msg = msg;
      return test;
    }

    public static InteropTest interopTest18()
    {
      InteropTest test = new InteropTest();
      IMessage msg = ContextFactory.Instance.CreateMessage();
      msg.UserData = new byte[] { 18 };
      // A stream with one value of each SDT type, many at range limits, followed by a nested map
      // repeating them as field_0 to field_39.
      IStreamContainer stream = SDTUtils.CreateStream(msg, 0);
      stream.AddBool(false);
      stream.AddBool(true);
      stream.AddUInt8(42);
      stream.AddUInt8(142);
      stream.AddInt8(42);
      stream.AddInt8(-42);
      stream.AddUInt16(42);
      stream.AddInt16(-42);
      stream.AddUInt16(1042);
      stream.AddInt16(-142);
      // Range limits: 65535 and -32768 for 16 bits, 4294967295 and int.MinValue for 32,
      // long.MaxValue and long.MinValue for 64.
      stream.AddUInt16(65535);
      stream.AddInt16(-32768);
      stream.AddUInt32(255);
      stream.AddInt32(-80);
      stream.AddUInt32(65535);
      stream.AddInt32(-32768);
      stream.AddUInt32(4294967295);
      stream.AddInt32(int.MinValue);
      stream.AddUInt64(255);
      stream.AddInt64(-80);
      stream.AddUInt64(65535);
      stream.AddInt64(-32768);
      stream.AddUInt64(4294967295);
      stream.AddInt64(-2147483648);
      // long.MaxValue is the largest UInt64 sent, and it still converts to long in equiv.
      stream.AddUInt64(long.MaxValue);
      stream.AddInt64(long.MinValue);
      stream.AddInt64(43112609);


      stream.AddChar('R');
      stream.AddChar('R');
      stream.AddByteArray(new byte[] { 0xc0, 0xde, 0xbe, 0xad, 0xad, 0xde, 0xef, 0xbe, (byte)'#', (byte)'D', (byte)'U', (byte)'w' });
      stream.AddFloat(3.14159f);
      stream.AddDouble(3.14159);
      stream.AddString("A short quick fox");
      // Number-like and boolean-like strings stay STRING fields, so equiv compares them as text,
      // not as numbers.
      stream.AddString("43112609");
      stream.AddString("3.14159");
      stream.AddString("true");
      stream.AddString("0");
      stream.AddString("-43112609");
      stream.AddDestination(ContextFactory.Instance.CreateTopic("level1/level2"));
      stream.AddNull();
      // The nested map is filled and closed before the enclosing stream is closed, matching the
      // order in which they were opened.
      IMapContainer map = stream.CreateMap();
      map.AddBool("field_0", false);
      map.AddBool("field_1", true);
      map.AddUInt8("field_2", 42);
      map.AddUInt8("field_3", 142);
      map.AddInt8("field_4", 42);
      map.AddInt8("field_5", -42);
      map.AddUInt16("field_6", 42);
      map.AddInt16("field_7", -42);
      map.AddUInt16("field_8", 1042);
      map.AddInt16("field_9", -142);
      map.AddUInt16("field_10", 65535);
      map.AddInt16("field_11", -32768);
      map.AddUInt32("field_12", 255);
      map.AddInt32("field_13", -80);
      map.AddUInt32("field_14", 65535);
      map.AddInt32("field_15", -32768);
      map.AddUInt32("field_16", 4294967295);
      map.AddInt32("field_17", int.MinValue);
      map.AddUInt64("field_18", 255);
      map.AddInt64("field_19", -80);
      map.AddUInt64("field_20", 65535);
      map.AddInt64("field_21", -32768);
      map.AddUInt64("field_22", 4294967295);
      map.AddInt64("field_23", -2147483648);
      map.AddUInt64("field_24", long.MaxValue);
      map.AddInt64("field_25", long.MinValue);
      map.AddInt64("field_26", 43112609);


      map.AddChar("field_27", 'R');
      map.AddChar("field_28", 'R');
      map.AddByteArray("field_29", new byte[] { 0xc0, 0xde, 0xbe, 0xad, 0xad, 0xde, 0xef, 0xbe, (byte)'#', (byte)'D', (byte)'U', (byte)'w' });
      map.AddFloat("field_30", 3.14159f);
      map.AddDouble("field_31", 3.14159);
      map.AddString("field_32", "A short quick fox");
      map.AddString("field_33", "43112609");
      map.AddString("field_34", "3.14159");
      map.AddString("field_35", "true");
      map.AddString("field_36", "0");
      map.AddString("field_37", "-43112609");
      map.AddDestination("field_38", ContextFactory.Instance.CreateTopic("level1/level2") );
      map.AddNull("field_39");
      map.Close();

      stream.Close();

      test.msg = msg;
      return test;
    }

    public static InteropTest interopTest19()
    {
      InteropTest test = new InteropTest();
      IMessage msg = ContextFactory.Instance.CreateMessage();
      msg.UserData = new byte[] { 19 };
      // Map mirror of test 18: the same values as named fields, with the stream nested inside the
      // map.
      IMapContainer map = SDTUtils.CreateMap(msg, 0);
      map.AddBool("field_0", false);
      map.AddBool("field_1", true);
      map.AddUInt8("field_2", 42);
      map.AddUInt8("field_3", 142);
      map.AddInt8("field_4", 42);
      map.AddInt8("field_5", -42);
      map.AddUInt16("field_6", 42);
      map.AddInt16("field_7", -42);
      map.AddUInt16("field_8", 1042);
      map.AddInt16("field_9", -142);
      map.AddUInt16("field_10", 65535);
      map.AddInt16("field_11", -32768);
      map.AddUInt32("field_12", 255);
      map.AddInt32("field_13", -80);
      map.AddUInt32("field_14", 65535);
      map.AddInt32("field_15", -32768);
      map.AddUInt32("field_16", 4294967295);
      map.AddInt32("field_17", int.MinValue);
      map.AddUInt64("field_18", 255);
      map.AddInt64("field_19", -80);
      map.AddUInt64("field_20", 65535);
      map.AddInt64("field_21", -32768);
      map.AddUInt64("field_22", 4294967295);
      map.AddInt64("field_23", -2147483648);
      map.AddUInt64("field_24", long.MaxValue);
      map.AddInt64("field_25", long.MinValue);
      map.AddInt64("field_26", 43112609);

      map.AddChar("field_27", 'R');
      map.AddChar("field_28", 'R');
      map.AddByteArray("field_29", new byte[] { 0xc0, 0xde, 0xbe, 0xad, 0xad, 0xde, 0xef, 0xbe, (byte)'#', (byte)'D', (byte)'U', (byte)'w' });
      map.AddFloat("field_30", 3.14159f);
      map.AddDouble("field_31", 3.14159);
      map.AddString("field_32", "A short quick fox");
      map.AddString("field_33", "43112609");
      map.AddString("field_34", "3.14159");
      map.AddString("field_35", "true");
      map.AddString("field_36", "0");
      map.AddString("field_37", "-43112609");
      map.AddDestination("field_38", ContextFactory.Instance.CreateTopic("level1/level2"));
      map.AddNull("field_39");
      // field_40 holds a nested stream of the same values; it is closed before the outer map.
      IStreamContainer stream = map.CreateStream("field_40");
      stream.AddBool(false);
      stream.AddBool(true);
      stream.AddUInt8(42);
      stream.AddUInt8(142);
      stream.AddInt8(42);
      stream.AddInt8(-42);
      stream.AddUInt16(42);
      stream.AddInt16(-42);
      stream.AddUInt16(1042);
      stream.AddInt16(-142);
      stream.AddUInt16(65535);
      stream.AddInt16(-32768);
      stream.AddUInt32(255);
      stream.AddInt32(-80);
      stream.AddUInt32(65535);
      stream.AddInt32(-32768);
      stream.AddUInt32(4294967295);
      stream.AddInt32(int.MinValue);
      stream.AddUInt64(255);
      stream.AddInt64(-80);
      stream.AddUInt64(65535);
      stream.AddInt64(-32768);
      stream.AddUInt64(4294967295);
      stream.AddInt64(-2147483648);
      stream.AddUInt64(long.MaxValue);
      stream.AddInt64(long.MinValue);
      stream.AddInt64(43112609);
      stream.AddChar('R');
      stream.AddChar('R');
      stream.AddByteArray(new byte[] { 0xc0, 0xde, 0xbe, 0xad, 0xad, 0xde, 0xef, 0xbe, (byte)'#', (byte)'D', (byte)'U', (byte)'w' });
      stream.AddFloat(3.14159f);
      stream.AddDouble(3.14159);
      stream.AddString("A short quick fox");
      stream.AddString("43112609");
      stream.AddString("3.14159");
      stream.AddString("true");
      stream.AddString("0");
      stream.AddString("-43112609");
      stream.AddDestination(ContextFactory.Instance.CreateTopic("level1/level2"));
      stream.AddNull();
      stream.Close();
      map.Close();
      test.msg = msg;
      return test;
    }

    /// <summary>
    /// A map with one null field; validateRecvMsg returns 20 without comparing anything, and
    /// createMessageByNumber gives null for it.
    /// </summary>
    public static InteropTest interopTest20()
    {
      InteropTest test = new InteropTest();
      IMessage msg = ContextFactory.Instance.CreateMessage();
      msg.UserData = new byte[] { 20 };
      IMapContainer map = SDTUtils.CreateMap(msg, 0);

      map.AddNull("field_1");
      map.Close();
      test.msg = msg;
      return test;
    }

    /// <summary>
    /// Stream counterpart of test 20 holding a single null; validation also skips it.
    /// </summary>
    public static InteropTest interopTest21()
    {
      InteropTest test = new InteropTest();
      IMessage msg = ContextFactory.Instance.CreateMessage();
      msg.UserData = new byte[] { 21 };
      IStreamContainer stream = SDTUtils.CreateStream(msg, 0);

      stream.AddNull();
      stream.Close();
      test.msg = msg;
      return test;
    }
  }
}

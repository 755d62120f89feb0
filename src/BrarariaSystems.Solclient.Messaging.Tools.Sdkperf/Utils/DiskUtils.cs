/*
 * Static helpers that write and read whole files, load subscription lines, and build the list of
 * message descriptions to publish. Both list builders clear the caller's list and gather content
 * variants: either SDM ids, or XML payloads and attachments that are read from files or generated
 * at given sizes. They then work out how many distinct messages to make from those variant counts
 * and the topic and queue counts, and double that number past a minimum. Finally they fill the
 * list round-robin, so message i takes entry i modulo each list's length. ReadFile supplies the
 * file-based payloads, and the static logger is the only shared state.
 */
using System;
using System.Text;
using System.IO;
using System.IO.Enumeration;
using System.Collections.Generic;
using System.ComponentModel.Design.Serialization;
using System.Runtime.Versioning;
using BrarariaSystems.Solclient.Messaging.Common;
using BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Config;
using BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Helper;
namespace BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Utils {
public class DiskUtils {
/// <summary>
/// These tags wrap generated XML payloads, and their combined length of 7 is the smallest XML size
/// allowed.
/// </summary>
private const string DEFAULT_PUB_XML_MSG_START_TAG = "<x>";
private const string DEFAULT_PUB_XML_MSG_END_TAG = "</x>";
private static PubSubLog.Logger logger = PubSubLog.LogManager.GetCurrentClassLogger();
/// <summary>
/// The constructor is private, so the class is used only through its static methods.
/// </summary>
private DiskUtils() {
}
/// <summary>
/// Any existing file at the path is overwritten (append is false), and the text is written with
/// StreamWriter's default encoding.
/// </summary>
public static void WriteFile(string fullFilePath, string contents) {
TextWriter fileWriter = null;
try {
fileWriter = new StreamWriter(fullFilePath, false);
fileWriter.Write(contents);
fileWriter.Close();
} finally {
if (fileWriter != null) {
fileWriter.Close();
}
}
}
/// <summary>
/// The result array is sized from the stream length up front and then filled in 10000-byte chunks
/// until Read returns 0.
/// </summary>
public static byte[] ReadFile(string fullFilePath) {
FileStream fileStream = File.OpenRead(fullFilePath);
byte[] result = new byte[fileStream.Length];
try {
int bytesRead, index;
index = 0;
do {
byte[] array = new byte[10000];
bytesRead = fileStream.Read(array, 0, array.Length);
// Only the bytes actually read are copied, and index advances so that the chunks land back to
// back.
Array.Copy(array, 0, result, index, bytesRead);
index += bytesRead;
} while (bytesRead > 0);
fileStream.Close();
return result;
} finally {
fileStream.Close();
}
}
/// <summary>
/// Used to create msg list for SDM messages only.
/// </summary>
public static void GenMsgListForSdm(PublishProperties publishProps, List<MsgProperties> msgsToPublish, int minMsgsListSize) {
// The caller's list is replaced, not appended to.
msgsToPublish.Clear();
List<int> sdmIdList = new List<int>();
int interopId;
// Find the SDM msg Ids to use for msg list gen.
for (interopId = InteropTest.MIN_INTEROP_ID; interopId <= InteropTest.MAX_INTEROP_ID; interopId++) {
switch (interopId) {
case 5:
case 10:
case 16:
case 17:
case 20:
case 21:
logger.Debug("GenMsgList: Skipping unsupported SDM msg Id in list gen: {0}", interopId);
continue;
default: break;
}
// Include supported message id.
sdmIdList.Add(interopId);
}
if (logger.IsDebugEnabled) {
logger.Debug("GenMsgList: Num topics: {0}, Num queues: {1}",
publishProps.TopicsList.Length, publishProps.QueuesList.Length
);
}
// A list multiplies the count only if it is non-empty and its length differs from the current
// count. With 3 ids and 3 topics the count stays 3, so ids and topics are paired by index rather
// than crossed.
int numMsgsPerList = 1; // Start with one content variant.
if (sdmIdList.Count != 0 && numMsgsPerList != sdmIdList.Count) {
numMsgsPerList *= sdmIdList.Count; // we have multiple sdmIds, muliply number of content variants.
}
if (publishProps.TopicsList.Length != 0 && numMsgsPerList != publishProps.TopicsList.Length) {
numMsgsPerList *= publishProps.TopicsList.Length;
}
if (publishProps.QueuesList.Length != 0 && numMsgsPerList != publishProps.QueuesList.Length) {
numMsgsPerList *= publishProps.QueuesList.Length;
}
// Make it at least minMsgs count.
for (int i = 0; i < 10; i++) {
if (numMsgsPerList > minMsgsListSize) {
break;
}
numMsgsPerList *= 2;
}
if (logger.IsDebugEnabled) {
logger.Debug("GenMsgList: Number of distinct message required: {0}", numMsgsPerList);
}
// The count is never below any non-empty list's length, so each id, topic and queue appears at
// least once in the round-robin.
for (int i = 0; i < numMsgsPerList; i++) {
MsgProperties sdm = new MsgProperties();
// Set sdm id
if (sdmIdList.Count > 0) {
sdm.SdmId = sdmIdList[i % sdmIdList.Count];
}
// Set the destinations
if (publishProps.TopicsList.Length != 0) {
sdm.Topic = Destination.TopicFromEncodedName(
publishProps.TopicsList[i % publishProps.TopicsList.Length]
);
}
if (publishProps.QueuesList.Length != 0) {
sdm.Queue = Destination.QueueFromEncodedName(
publishProps.QueuesList[i % publishProps.QueuesList.Length]
);
}
msgsToPublish.Add(sdm);
} // for generation of messages
}
/// <summary>
/// Generate user property map and sdm from combination of user properties from -xmf and payloads.
/// This could get totally crazy.
/// </summary>
public static void GenMsgList(PublishProperties publishProps, List<MsgProperties> msgsToPublish, int minMsgsListSize) {
List<byte[]> xmlPayloadList = new List<byte[]>();
List<byte[]> attachmentList = new List<byte[]>();
msgsToPublish.Clear();
if (logger.IsDebugEnabled) {
logger.Debug("GenMsgList: Msg list sizes (xml,attach,xmlSize,attachSize): ({0},{1},{2},{3})", publishProps.XmlPayloadList.Length, publishProps.AttachmentList.Length, publishProps.XmlSizeList.Length, publishProps.AttachmentSizeList.Length);
logger.Debug("GenMsgList: Num topics: {0}, Num queues: {1}", publishProps.TopicsList.Length, publishProps.QueuesList.Length);
}
// Attachments and schemas alone don't qualify here; at least one of XML files, XML sizes, topics
// or queues is needed.
if ( publishProps.XmlPayloadList.Length == 0 &&
publishProps.TopicsList.Length == 0 &&
publishProps.XmlSizeList.Length == 0 &&
publishProps.QueuesList.Length == 0
) {
throw new Exception("Must specify at least one routable component.  Ie topic or xml etc.");
}
// Files in XmlPayloadList take precedence, and XmlSizeList is used only when no files are given.
if (publishProps.XmlPayloadList.Length != 0) {
foreach (string fileName in publishProps.XmlPayloadList) {
if (logger.IsDebugEnabled) {
logger.Debug("GenMsgList: Adding message {0} to list", fileName);
}
byte[] read = ReadFile(fileName);
xmlPayloadList.Add(read);
} // End foreach
}
else if (publishProps.XmlSizeList.Length != 0) {
foreach (Int32 xmlSize in publishProps.XmlSizeList) {
byte[] read = null;
int startTagLength = DEFAULT_PUB_XML_MSG_START_TAG.Length;
int endTagLength = DEFAULT_PUB_XML_MSG_END_TAG.Length;
int tagLen = startTagLength + endTagLength;
if (xmlSize < tagLen) {
StringBuilder tmp = new StringBuilder();
tmp.AppendFormat("GenMsgList: Payload size {0} is too short.  Minimum is {1}",
xmlSize, tagLen);
throw new ApplicationException(tmp.ToString());
}
StringBuilder content = new StringBuilder();
// For size 20, the tags take 7 and leave 13, so 13/8 gives one 8-character ":0000000" counter. The
// start tag plus counter is 11 characters, 20-11-4 leaves 5 'x' characters of padding, and the
// result is exactly 20 bytes.
int alteredContentSize = xmlSize - tagLen;
content.Append(DEFAULT_PUB_XML_MSG_START_TAG);
// Guarantee unique payloads
for (int i = 0; i < (alteredContentSize / 8); i++) {
content.AppendFormat(":{0:X7}", i);
}
alteredContentSize = xmlSize - content.Length - endTagLength;
for (int i = 0; i < alteredContentSize; i++) {
content.Append("x");
}
content.Append(DEFAULT_PUB_XML_MSG_END_TAG);
read = new ASCIIEncoding().GetBytes(content.ToString());
if (logger.IsDebugEnabled) {
logger.Debug("GenMsgList: Adding default message of size {0} to list", xmlSize);
}
xmlPayloadList.Add(read);
} // End foreach
} // end xml file var payload method.
if (publishProps.AttachmentList.Length != 0) {
foreach (string fileName in publishProps.AttachmentList) {
if (logger.IsDebugEnabled) {
logger.Debug("GenMsgList: Adding attachment {0} to list", fileName);
}
byte[] read = ReadFile(fileName);
attachmentList.Add(read);
} // End foreach
}
else if (publishProps.AttachmentSizeList.Length != 0) {
foreach (Int32 attachmentSize in publishProps.AttachmentSizeList) {
byte[] read = null;
StringBuilder content = new StringBuilder();
for (int i = 0; i < (attachmentSize / 8); i++) {
content.AppendFormat(":{0:X7}", i);
}
int alteredContentSize = attachmentSize - content.Length;
for (int i = 0; i < alteredContentSize; i++) {
content.Append("A");
}
read = new ASCIIEncoding().GetBytes(content.ToString());
if (logger.IsDebugEnabled) {
logger.Debug("GenMsgList: Adding default message of size {0} to list", attachmentSize);
}
attachmentList.Add(read);
} // End foreach
} // end attachment var payload method.
int numMsgsPerList = 1; // Start with one content variant.
// The count follows the same rules as the SDM builder: multiply only by non-empty lengths that
// differ from the running count, then double past minMsgsListSize at most ten times. Two payloads
// and two topics give 2 messages, with payload 0 always going to topic 0.
if (xmlPayloadList.Count != 0 && numMsgsPerList != xmlPayloadList.Count) {
numMsgsPerList *= xmlPayloadList.Count; // we have multiple payload, muliply number of content variants.
}
if (attachmentList.Count != 0 && numMsgsPerList != attachmentList.Count) {
numMsgsPerList *= attachmentList.Count;
}
if (publishProps.TopicsList.Length != 0 && numMsgsPerList != publishProps.TopicsList.Length) {
numMsgsPerList *= publishProps.TopicsList.Length;
}
if (publishProps.QueuesList.Length != 0 && numMsgsPerList != publishProps.QueuesList.Length) {
numMsgsPerList *= publishProps.QueuesList.Length;
}
// Make it at least minMsgs count.
for (int i = 0; i < 10; i++) {
if (numMsgsPerList > minMsgsListSize) {
break;
}
numMsgsPerList *= 2;
}
if (logger.IsDebugEnabled) {
logger.Debug("GenMsgList: Number of distinct message required: {0}", numMsgsPerList);
}
for (int i = 0; i < numMsgsPerList; i++) {
MsgProperties payload = new MsgProperties();
// set the content
if (xmlPayloadList.Count > 0) {
payload.XmlPayload = xmlPayloadList[i % xmlPayloadList.Count];
}
if (attachmentList.Count > 0) {
payload.Attachment = attachmentList[i % attachmentList.Count];
}
// Set the destinations
if (publishProps.TopicsList.Length != 0) {
// The name is first parsed as an encoded destination. If that throws ArgumentOutOfRangeException,
// the raw string is made into a plain topic through the context factory instead.
try {
payload.Topic = Destination.TopicFromEncodedName(publishProps.TopicsList[i % publishProps.TopicsList.Length]);
} catch (ArgumentOutOfRangeException) {
payload.Topic = ContextFactory.Instance.CreateTopic(publishProps.TopicsList[i % publishProps.TopicsList.Length]);
}
}
if (publishProps.QueuesList.Length != 0) {
payload.Queue = Destination.QueueFromEncodedName(
publishProps.QueuesList[i % publishProps.QueuesList.Length]
);
}
// Schemas also cycle by index but don't add to the message count, so some may go unused.
if (publishProps.SchemaList.Length != 0) {
payload.SchemaHelper = publishProps.SchemaList[i % publishProps.SchemaList.Length];
}
msgsToPublish.Add(payload);
} // for generation of messages
}
/// <summary>
/// Each line of the file becomes one entry, in order, including blank lines and without trimming.
/// </summary>
public static List<string> LoadSubscriptionsFile(String filename) {
List<string> topicsList = new List<string>();
using (TextReader textReader = new StreamReader(filename)) {
string subLine;
while ((subLine = textReader.ReadLine()) != null) {
topicsList.Add(subLine);
}
}
return topicsList;
}
}
}

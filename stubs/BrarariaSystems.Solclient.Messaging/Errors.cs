// Stand-in for the messaging API's error reporting: the exception every failing call throws and the
// per-thread "last error" it records.
using System;

namespace BrarariaSystems.Solclient.Messaging
{
    /// <summary>
    /// Why a call failed.
    /// </summary>
    public enum SDKErrorSubCode
    {
        Ok,
        InitNotCalled,
        ParamConflict,
        ContainerClosed,
        ClientNameAlreadyInUse,
        SessionNotConnected,
        ParamNullIllegal,
        UnknownClientName,
        InvalidSubscription,
        EndpointAlreadyExists,
        UnknownEndpoint,
        PermissionNotAllowed,
        InvalidSelector,
        ReplayStartNotFound,
        OutcomeNotAllowed,
        TransactionClosed,
        CommitFailed
    }

    /// <summary>
    /// Details of one failure.
    /// </summary>
    public sealed class SDKErrorInfo
    {
        internal static readonly SDKErrorInfo Ok = new SDKErrorInfo(SDKErrorSubCode.Ok, 0, "OK");

        internal SDKErrorInfo(SDKErrorSubCode subCode, int responseCode, string errorStr)
        {
            SubCode = subCode;
            ResponseCode = responseCode;
            ErrorStr = errorStr;
        }

        /// <summary>
        /// Why the call failed.
        /// </summary>
        public SDKErrorSubCode SubCode { get; }

        /// <summary>
        /// The broker's HTTP-style status when the broker refused; 0 when the API refused locally.
        /// </summary>
        public int ResponseCode { get; }

        /// <summary>
        /// Readable description.
        /// </summary>
        public string ErrorStr { get; }
    }

    /// <summary>
    /// Thrown by every API call that fails; creating it also records it as the thread's last error.
    /// </summary>
    public class OperationErrorException : Exception
    {
        [ThreadStatic]
        internal static SDKErrorInfo LastOnThread;

        internal OperationErrorException(SDKErrorSubCode subCode, int responseCode, string errorStr)
            : base(errorStr)
        {
            ErrorInfo = new SDKErrorInfo(subCode, responseCode, errorStr);
            LastOnThread = ErrorInfo;
        }

        /// <summary>
        /// Details of the failure; never null.
        /// </summary>
        public SDKErrorInfo ErrorInfo { get; }
    }
}

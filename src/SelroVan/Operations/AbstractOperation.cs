/*
 * Base for every operation. A subclass passes its operation code to the constructor, and its
 * DataAttribute fields are turned into a Photon OperationRequest by ToClientRequest. ExecuteLocal
 * runs the operation in-process instead: Execute builds a default response and lets ExecuteImpl
 * replace it. Each instance takes a process-wide request id from a locked counter. Every request
 * except Authorize also snapshots the current account's changed prefs, so they travel with it.
 */
using ExitGames.Client.Photon;
using System;
using SelroVan.GameData;
using SelroVan.Utils;

namespace SelroVan.Operations
{
    public abstract class AbstractOperation
    {
        /// <summary>
        /// Parameter codes 249 to 253 are reserved for fields shared by all requests and responses.
        /// </summary>
        public const byte KEY_SERVER_TIMESTAMP_UTC = 249;
        public const byte KEY_REQUEST_UID = 250;
        public const byte KEY_TRIGGERED_EVENTS = 251;
        public const byte KEY_ACCOUNT_PREFS = 252;
        public const byte KEY_UNIT_TURN_INDEX = 253;

        public readonly OperationCodes operationCode;
        protected AbstractResponse response;

        [DataAttribute(code = KEY_ACCOUNT_PREFS, isOptional = true)]
        public byte[] accountPrefs;
        /// <summary>
        /// Each instance takes its id from the shared counter when it is constructed, so ids rise
        /// in construction order: the first operation gets 1, the next 2.
        /// </summary>
        [DataAttribute(code = KEY_REQUEST_UID, isOptional = true)]
        public long requestUID = GetNextUniqueRequestUID();

        /// <summary>
        /// Reads the shared ServerRequest.account, so every operation in the process sees the same
        /// account.
        /// </summary>
        protected AccountData account
        {
            get
            {
                return ServerRequest.account;
            }
        }

        public AbstractOperation(OperationCodes operationCode)
        {
            this.operationCode = operationCode;
            // Authorize requests never carry prefs. Other requests carry them only when an account
            // exists and GetPrefsIfChanged returns non-null.
            if (operationCode != OperationCodes.Authorize && ServerRequest.account != null)
            {
                this.accountPrefs = ServerRequest.account.GetPrefsIfChanged();
                if (accountPrefs != null)
                {
                    // The array is cloned, so later changes to the account's array don't alter
                    // what this request sends.
                    this.accountPrefs = (byte[])this.accountPrefs.Clone();
                }
            }
        }

        /// <summary>
        /// Does nothing by default, so the plain AbstractResponse from Execute is returned.
        /// Overrides assign response to return their own reply type.
        /// </summary>
        protected virtual void ExecuteImpl()
        {
        }

        public AbstractResponse ExecuteLocal()
        {
            return Execute();
        }

        /// <summary>
        /// Only the operation code and the serialized fields go into the request; no local response
        /// is built.
        /// </summary>
        public OperationRequest ToClientRequest()
        {
            var requestFromClient = new OperationRequest()
            {
                OperationCode = (byte)operationCode,
                Parameters = Serializer.ToData(this),
            };
            return requestFromClient;
        }

        protected virtual AbstractResponse Execute()
        {
            response = new AbstractResponse(operationCode);
            // The request id is set before ExecuteImpl and again after it, because ExecuteImpl may
            // replace response with a new object whose id would otherwise stay 0.
            response.requestUID = requestUID;
            ExecuteImpl();
            response.requestUID = requestUID;
            return response;
        }

        private static Object _gRequestCounterLock = new Object();
        private static long _gRequestCounter = 0;
        /// <summary>
        /// The lock keeps increment and read atomic across threads. The counter starts at 0, so the
        /// first id returned is 1.
        /// </summary>
        private static long GetNextUniqueRequestUID()
        {
            lock (_gRequestCounterLock)
            {
                _gRequestCounter++;
                return _gRequestCounter;
            }
        }
    }
}

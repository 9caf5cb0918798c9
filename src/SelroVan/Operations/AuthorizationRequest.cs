/*
 * Authorize request. login, isRecconecting and continueMatchMaking are required, and the rest are
 * optional. Because its code is Authorize, the base constructor attaches no account prefs.
 */
using System.Collections.Generic;
using SelroVan.GameData;

namespace SelroVan.Operations
{
    public class AuthorizationRequest : AbstractOperation
    {
        [DataAttribute(code = 0)]
        public string login;
        [DataAttribute(code = 1, isOptional = true)]
        public string userName;
        /// <summary>
        /// Maps string keys to hash bytes and is sent only when present.
        /// </summary>
        [DataAttribute(code = 2, isOptional = true)]
        public Dictionary<string, byte[]> dataHashes;
        [DataAttribute(code = 3)]
        public bool isRecconecting;
        [DataAttribute(code = 4)]
        public bool continueMatchMaking;
        /// <summary>
        /// Optional long, and 0 when not set.
        /// </summary>
        [DataAttribute(code = 5, isOptional = true)]
        public long lastAuthorizationTime;
		[DataAttribute(code = 6, isOptional = true)]
        public string deviceId;
		[DataAttribute(code = 7, isOptional = true)]
        public string deviceModel;
        [DataAttribute(code = 8, isOptional = true)]
        public Store provider;
        [DataAttribute(code = 9, isOptional = true)]
        public string buildType;

        public AuthorizationRequest() : base(OperationCodes.Authorize)
        {
        }
    }
}

/*
 * Reply to Authorize. Every field is optional, so a reply may carry just an error, or the account,
 * data bytes, a daily-reward flag and a game-ready event.
 */
using SelroVan.Events;
using SelroVan.GameData;
using System.Collections.Generic;

namespace SelroVan.Operations
{
    public class AuthorizationResponse : AbstractResponse
    {
        [DataAttribute(code = 0, isOptional = true)]
        public AccountData account;
        [DataAttribute(code = 1, isOptional = true)]
        public AuthorizationError error;
        [DataAttribute(code = 2, isOptional = true)]
        public Dictionary<string, byte[]> dataBytes;
        [DataAttribute(code = 3, isOptional = true)]
        public bool isDailyRewardAvailable;
        [DataAttribute(code = 4, isOptional = true)]
        public GameReadyEvent gameReadyEvent;

        public AuthorizationResponse() : base(OperationCodes.Authorize)
        {
        }

        /// <summary>
        /// None is 0, the enum default, so a reply with no error set reads as None.
        /// </summary>
        public enum AuthorizationError
        {
            None,
            ClientOutdated
        }
    }
}

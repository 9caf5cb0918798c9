/*
 * Request naming an event with optional string parameters. Run locally, ExecuteImpl does nothing,
 * so the default base response is returned.
 */
using System.Collections.Generic;

namespace SelroVan.Operations
{
    public class LogEventRequest : AbstractOperation
    {
        [DataAttribute(code = 0)]
        public string eventName;
        [DataAttribute(code = 1, isOptional = true)]
        public Dictionary<string, string> parameters;

        public LogEventRequest() : base(OperationCodes.LogEvent)
        {
        }

        protected override void ExecuteImpl()
        {
        }
    }
}

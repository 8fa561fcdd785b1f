/*
 * Describes a logic-error body: a top-level code, text code, message and payload, plus an errors
 * list that starts as one LogicError built from the same values. LogicErrorResponseException wraps
 * such a response, rejects null and exposes it read-only.
 */
using Cyvatra.Libraries.CSharp.Api.Abstractions.Models.LogicErrors;
using Newtonsoft.Json;

namespace Cyvatra.Libraries.CSharp.Api.Abstractions.Models.Responses
{
    public class LogicErrorResponse
    {
        public LogicErrorResponse(
            int code = -1,
            string? codeAsString = null,
            string? message = null,
            object? data = null)
        {
            // No trace id is set here, so it stays null until someone assigns it.
            TraceId = null;
            Code = code;
            CodeAsString = codeAsString;
            Message = message;
            Data = data;
            // Errors holds its own record built from the arguments, so later changes to Code,
            // Message or the other fields do not reach it. For example, new LogicErrorResponse(5)
            // followed by Code = 7 leaves Errors with code 5.
            Errors = new[]
            {
                new LogicError(code, codeAsString, message, data),
            };
        }

        [JsonProperty("trace_id")]
        public string? TraceId { get; set; }

        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("code_as_string")]
        public string? CodeAsString { get; set; }

        /// <summary>
        ///     Additional message for endpoint consumer. Use only for
        ///     business-related notification and never implement business
        ///     logic based on message inspection.
        /// </summary>
        [JsonProperty("message")]
        public string? Message { get; set; }

        /// <summary>
        ///     Custom endpoint-related data to return.
        /// </summary>
        [JsonProperty("data")]
        public object? Data { get; set; }

        /// <summary>
        /// Settable to any sequence, so it may hold more or different errors than the top-level
        /// fields describe.
        /// </summary>
        [JsonProperty("errors")]
        public IEnumerable<LogicError> Errors { get; set; }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }

    public class LogicErrorResponseException
        : Exception
    {
        public LogicErrorResponseException(
            LogicErrorResponse response) : base()
        {
            if (response is null)
            {
                throw new ArgumentNullException(nameof(response));
            }

            Response = response;
        }

        public LogicErrorResponse Response { get; }
    }
}

/*
 * Describes an HTTP error body with trace id, status code, its text form, message and payload,
 * serialized under the names set by the JsonProperty attributes. HttpErrorResponseException
 * carries such a response through exception flow and refuses a null one.
 */
using Cyvatra.Libraries.CSharp.Api.Extensions;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using System.Net;

namespace Cyvatra.Libraries.CSharp.Api.Abstractions.Models.Responses
{
    public class HttpErrorResponse
    {
        public HttpErrorResponse()
        {
            // The defaults describe a 400 response whose text form is the enum name, with no trace
            // id.
            TraceId = null;
            StatusCode = HttpStatusCode.BadRequest;
            StatusCodeAsString = HttpStatusCode.BadRequest.ToString();
            Message = null;
            Data = null;
        }

        public HttpErrorResponse(
            HttpStatusCode statusCode,
            string? statusCodeAsString = null,
            string? message = null,
            object? data = null,
            HttpContext? context = null)
        {
            // The trace id always comes from the extension, even when context is null, because an
            // extension method can be called on a null receiver.
            TraceId = context.PrepareTraceIdentifier();
            StatusCode = statusCode;
            // Unlike the parameterless constructor, this one does not derive the text form from
            // statusCode, so it stays null unless passed.
            StatusCodeAsString = statusCodeAsString;
            Message = message;
            Data = data;
        }

        [JsonProperty("trace_id")]
        public string? TraceId { get; set; }

        [JsonProperty("status_code")]
        public HttpStatusCode StatusCode { get; set; }

        [JsonProperty("status_code_as_string")]
        public string? StatusCodeAsString { get; set; }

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

        public override string ToString()
        {
            // Produces the JSON body, using the property names from the JsonProperty attributes.
            return JsonConvert.SerializeObject(this);
        }
    }

    public class HttpErrorResponseException
        : Exception
    {
        public HttpErrorResponseException(
            HttpErrorResponse response) : base()
        {
            // Failing here means Response is never null right after construction, although it
            // stays settable afterwards.
            if (response is null)
            {
                throw new ArgumentNullException(nameof(response));
            }

            Response = response;
        }

        public HttpErrorResponse Response { get; set; }
    }
}

/*
 * Action result that writes a JSON success response with the given status code and, when data is
 * present, the data serialized by Newtonsoft as the body.
 */
using Cyvatra.Libraries.CSharp.Api.Extensions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System.Net;

namespace Cyvatra.Libraries.CSharp.Api.Abstractions.Models.Results
{
    public class SuccessResult : ActionResult
    {
        private readonly HttpStatusCode _statusCode;

        private readonly object? _data;

        public SuccessResult(HttpStatusCode statusCode, object? data = null)
        {
            _statusCode = statusCode;
            _data = data;
        }

        public override async Task ExecuteResultAsync(ActionContext context)
        {
            await base.ExecuteResultAsync(context);

            var response = context.HttpContext.Response;

            // Content type and status must be set before WriteAsync, because writing the body
            // starts the response and headers can no longer change after that.
            response.ContentType = "application/json";

            response.StatusCode = (int) _statusCode;

            response.MarkAsCyvatra();

            // When data is null the status and headers are still sent, with an empty body.
            if (_data is not null)
            {
                var content = JsonConvert.SerializeObject(_data);

                await response.WriteAsync(content);
            }
        }
    }
}

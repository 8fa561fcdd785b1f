/*
 * Turns an HTTP-level error into a JSON response. The constructors only store the status code, its
 * optional text form, the message and the data. The second constructor copies these from an
 * existing HttpErrorResponse. ExecuteResultAsync later builds a fresh HttpErrorResponse stamped
 * with a trace id, sets the response headers and writes the serialized body.
 */
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Cyvatra.Libraries.CSharp.Api.Abstractions.Models.Responses;
using Cyvatra.Libraries.CSharp.Api.Extensions;

namespace Cyvatra.Libraries.CSharp.Api.Abstractions.Models.Results;

/// <summary>
/// Результат, возващаемый в случаях ошибок уровня HTTP
/// </summary>
public class HttpErrorResult : ActionResult
{
    private readonly HttpStatusCode _statusCode;
    private readonly string _statusCodeAsString;
    private readonly string _message;
    private readonly object _data;

    /// <summary>
    /// Инициализирует новый экземпляр
    /// </summary>
    /// <param name="statusCode">Статус-код ответа</param>
    /// <param name="statusCodeAsString">Строчное представление статус-кода ответа</param>
    /// <param name="message">Сообщение ошибки</param>
    /// <param name="data">Данные ошибки</param>
    public HttpErrorResult(HttpStatusCode statusCode, string statusCodeAsString = "", string message = "",
        object data = null)
    {
        _statusCode = statusCode;
        _statusCodeAsString = statusCodeAsString;
        _message = message;
        _data = data;
    }

    /// <summary>
    /// Инициализирует новый экземпляр на основе ответа с ошибкой
    /// </summary>
    /// <param name="response">Ответ с ошибкой</param>
    public HttpErrorResult(HttpErrorResponse response) : this(response.StatusCode, response.StatusCodeAsString,
        response.Message, response.Data)
    {
    }

    public override async Task ExecuteResultAsync(ActionContext context)
    {
        await base.ExecuteResultAsync(context);

        // A blank text form falls back to the enum name. For example, HttpStatusCode.NotFound
        // gives "NotFound".
        var strStatusCode = _statusCodeAsString;
        if (string.IsNullOrWhiteSpace(strStatusCode))
            strStatusCode = _statusCode.ToString();

        // The trace id is the current Activity trace id when one exists; otherwise it is
        // HttpContext.TraceIdentifier.
        var content = new HttpErrorResponse
        {
            TraceId = context.HttpContext.PrepareTraceIdentifier(),
            StatusCode = _statusCode,
            StatusCodeAsString = strStatusCode,
            Message = _message,
            Data = _data
        }.ToString();

        var httpResponse = context.HttpContext.Response;
        httpResponse.ContentType = "application/json";
        // The numeric status comes from the enum value, so NotFound becomes 404.
        httpResponse.StatusCode = (int)_statusCode;
        httpResponse.MarkAsCyvatra();
        // The content type, status and protocol header are all set above because they have to be
        // in place before the body is written.
        await httpResponse.WriteAsync(content);
    }
}

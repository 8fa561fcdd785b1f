/*
 * Sends one or more logic errors as a 422 JSON response. The first error is the primary one: its
 * fields fill the top-level Code, CodeAsString, Message and Data. Every stored error, the primary
 * included, goes into the Errors list. The sequence constructor chains to the single-error
 * constructor with the first element, then appends the remaining elements through Add.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Cyvatra.Libraries.CSharp.Api.Abstractions.Models.LogicErrors;
using Cyvatra.Libraries.CSharp.Api.Abstractions.Models.Responses;
using Cyvatra.Libraries.CSharp.Api.Extensions;

namespace Cyvatra.Libraries.CSharp.Api.Abstractions.Models.Results;

/// <summary>
/// Результат, возвращаемый c HTTP-статусом 422 Unprocessable Entity, содержащий ошибку в логике API
/// </summary>
public class LogicErrorResult : ActionResult
{
    #region Поля и конструктор

    private readonly LogicError _error;
    private readonly List<LogicError> _errors;

    /// <summary>
    /// Инициализирует новый экземпляр 
    /// </summary>
    /// <param name="code">Числовой код ошибки</param>
    /// <param name="codeAsString">Строковый код ошибки</param>
    /// <param name="message">Сообщение ошибки</param>
    /// <param name="data">Данные ошибки</param>
    public LogicErrorResult(int code = -1, string codeAsString = null, string message = null, object data = null) :
        this(new LogicError(code, codeAsString, message, data))
    {
    }

    /// <inheritdoc cref="LogicError" />
    public LogicErrorResult(LogicError error)
    {
        // A null or empty sequence reaches this check as null through FirstOrDefault, so it fails
        // here before Skip(1) runs.
        if (null == error)
            throw new ArgumentNullException(nameof(error));

        _error = error;
        // The list starts with the primary error, so it repeats the top-level fields. For example,
        // [a, null, b] gives a primary of a and a list of [a, b].
        _errors = new List<LogicError> { error };
    }

    /// <inheritdoc cref="LogicError" />
    public LogicErrorResult(IEnumerable<LogicError> errors) : this(errors?.FirstOrDefault()) =>
        Add(errors.Skip(1));
    #endregion

    private void Add(LogicError error) => Add(new[] { error });

    private void Add(IEnumerable<LogicError> errors)
    {
        if (errors is null)
            throw new ArgumentNullException(nameof(errors));

        foreach (var error in errors)
        {
            // Null entries are dropped rather than stored, so the list never contains null.
            if (null == error) continue;

            _errors.Add(error);
        }
    }

    /// <inheritdoc/>
    public override async Task ExecuteResultAsync(ActionContext context)
    {
        await base.ExecuteResultAsync(context);
        // The top-level fields describe only the primary error. The full set is carried in Errors.
        var content = new LogicErrorResponse(-1)
        {
            TraceId = context.HttpContext.PrepareTraceIdentifier(),
            Code = _error.Code,
            CodeAsString = _error.CodeAsString,
            Message = _error.Message,
            Data = _error.Data,
            Errors = _errors
        }.ToString();

        var httpResponse = context.HttpContext.Response;
        httpResponse.ContentType = "application/json";
        // The status is 422 whatever codes the errors carry.
        httpResponse.StatusCode = StatusCodes.Status422UnprocessableEntity;
        httpResponse.MarkAsCyvatra();
        await httpResponse.WriteAsync(content);
    }
}

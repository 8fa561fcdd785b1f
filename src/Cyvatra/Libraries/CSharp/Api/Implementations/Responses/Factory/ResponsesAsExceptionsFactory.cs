/*
 * Builds, without throwing, the exception objects that carry this API's error replies:
 * HttpErrorResponseException wraps an HttpErrorResponse with an HTTP status, and
 * LogicErrorResponseException wraps a LogicErrorResponse with an integer code and optional extra
 * errors. Every named helper funnels into one of the two CustomErrorResponse overloads. The caller
 * throws the result; ApiResponseHandler catches both types and writes the wrapped response, and it
 * also calls InternalServerError itself for unexpected exceptions.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Cyvatra.Libraries.CSharp.Api.Abstractions.Models.LogicErrors;
using Cyvatra.Libraries.CSharp.Api.Abstractions.Models.LogicErrors.Old;
using Cyvatra.Libraries.CSharp.Api.Abstractions.Models.Responses;
using Cyvatra.Libraries.CSharp.Api.Extensions;
using Microsoft.AspNetCore.Http;


namespace Cyvatra.Libraries.CSharp.Api.Implementations.Responses.Factory;

public class ResponsesAsExceptionsFactory
{
	/// <summary>
	/// The context may be omitted; it is passed to each HttpErrorResponse and used for the trace id
	/// of multi-error logic replies, where a null context leaves TraceId null through the
	/// null-conditional call.
	/// </summary>
	public ResponsesAsExceptionsFactory(HttpContext context = null)
	{
		_context = context;
	}


	private readonly HttpContext _context;


	public HttpErrorResponseException BadRequest(string message = null, object data = null)
	{
		return CustomErrorResponse(HttpStatusCode.BadRequest, "Bad Request", message, data);
	}

	public HttpErrorResponseException Unauthorized(string message = null, object data = null)
	{
		return CustomErrorResponse(HttpStatusCode.Unauthorized, "Unauthorized", message, data);
	}

	public HttpErrorResponseException Forbidden(string message = null, object data = null)
	{
		return CustomErrorResponse(HttpStatusCode.Forbidden, "Forbidden", message, data);
	}


	public HttpErrorResponseException NotFound(string message = null, object data = null)
	{
		return
			CustomErrorResponse(HttpStatusCode.NotFound,
				"Not Found", message, data);
	}

	public HttpErrorResponseException NotFound<T>(object id, string entity = "", string message = null, object data = null)
	{
		entity = PrepareEntityName<T>(entity);
		// PrepareMessage keeps a non-blank message; otherwise, for NotFound<Order>(7), the text
		// becomes "Not found Order with ID (#7) not found."
		message = PrepareMessage(message, $"Not found {entity} with ID (#{id}) not found.");

		return
			CustomErrorResponse(HttpStatusCode.NotFound,
				"Not Found", message, data);
	}

	/// <summary>
	/// A blank or null entity falls back to the type's short name, without its namespace.
	/// </summary>
	private static string PrepareEntityName<T>(string entity)
	{
		if (false == string.IsNullOrWhiteSpace(entity))
		{
			return entity;
		}

		return typeof(T).Name;
	}

	private static string PrepareMessage(string message, string @default)
	{
		if (false == string.IsNullOrWhiteSpace(message))
		{
			return message;
		}

		return @default;
	}


	public LogicErrorResponseException LogicError(int code = -1, string codeAsString = null,
		string message = null, object data = null)
	{
		return CustomErrorResponse(code, codeAsString, message, data);
	}

	public LogicErrorResponseException LogicError(LogicError error, object data)
	{
		var finalError = new LogicError(error, data);

		return CustomErrorResponse(finalError.Code, finalError.CodeAsString, finalError.Message, finalError.Data);
	}

	public LogicErrorResponseException LogicError(params LogicError[] errors)
	{
		return LogicError(new LogicErrorsSet(errors));
	}

	public LogicErrorResponseException LogicError(IEnumerable<LogicError> errors)
	{
		return LogicError(new LogicErrorsSet(errors));
	}
	
	[System.Obsolete("Method is obsolete. Use method with passing `LogicErrorsSet`.")]
	public LogicErrorResponseException LogicError(LogicErrorContainer container)
	{
		return LogicError(container.Errors);
	}

	public LogicErrorResponseException LogicError(LogicErrorsSet container)
	{
		if (container.IsOk)
		{
			// A container reporting IsOk is treated as empty and rejected, since there is no error
			// to raise.
			throw new System.ArgumentException("container can't be empty.");
		}

		// We only can throws one of them therefore will set top one and put others into `errors`.
		var top = container.TopError;

		// Because a sequence is always passed here, even a single error takes the multi-error
		// branch of CustomErrorResponse, with an empty Errors list.
		return CustomErrorResponse(
			top.Code, top.CodeAsString, top.Message, top.Data,
			container.Errors.Skip(1));
	}
	
	public HttpErrorResponseException InternalServerError(string message = null,
		object data = null)
	{
		return CustomErrorResponse(HttpStatusCode.InternalServerError,
			"Internal Server Error", message, data);
	}


	public HttpErrorResponseException CustomErrorResponse(HttpStatusCode statusCode,
		string statusCodeAsString = null, string message = null, object data = null)
	{
		return
			new HttpErrorResponseException(
				new HttpErrorResponse(statusCode, statusCodeAsString, message, data, _context));
	}

	public LogicErrorResponseException CustomErrorResponse(int code, string codeAsString = null,
		string message = null, object data = null, IEnumerable<LogicError> errors = null)
	{
		LogicErrorResponse response;

		// Only one.
		if (null == errors)
		{
			response =
				new LogicErrorResponse(code, codeAsString, message, data);
		}
		// And few.
		else
		{
			// The constructor placeholders are all overwritten by the initializer, which also sets
			// TraceId from the context.
			response =
				new LogicErrorResponse(-1, null, null, null)
				{
					TraceId = _context?.PrepareTraceIdentifier(),

					Code = code,
					CodeAsString = codeAsString,
					Message = message,
					Data = data,

					Errors = errors
				};
		}

		return new LogicErrorResponseException(response);
	}
}

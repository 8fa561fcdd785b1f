using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cyvatra.Libraries.CSharp.Api.Abstractions.Models.Responses;
using Cyvatra.Libraries.CSharp.Api.Abstractions.Models.Settings;
using Cyvatra.Libraries.CSharp.Api.Extensions;
using Cyvatra.Libraries.CSharp.Api.Implementations.Responses.Factory;
using Cyvatra.Libraries.CSharp.Abstractions.Reports;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;


namespace Cyvatra.Libraries.CSharp.Api.Implementations;

public class ApiResponseHandler
{
	private readonly RequestDelegate _nextAsync;

	private readonly IServiceProvider _provider;

	private readonly ApiResponseHandlerSettings _settings;


	public ApiResponseHandler(RequestDelegate nextAsync, IServiceProvider provider)
	{
		_nextAsync = nextAsync;

		_provider = provider;
		// Middleware is built once, so the settings are read once and shared by every request.
		_settings = provider.GetService<ApiResponseHandlerSettings>();
	}


	/// <summary>
	/// The ignore list is checked before the apply list, so a URL matching both is passed through
	/// untouched; when neither matches, DefaultStrategy decides.
	/// </summary>
	public async Task InvokeAsync(HttpContext context)
	{
		// URL processed without this service.
		if (_settings.NeedIgnore(context))
		{
			// Invoke a next middle.
			await _nextAsync.Invoke(context);
		}
		// URL processed with that service.
		else if (_settings.NeedProcess(context))
		{
			await ProcessLikeCyvatraAsync(context);
		}
		// By default - not process URL if not override it.
		else if (ApiResponseHandleStrategy.Default == _settings.DefaultStrategy)
		{
			// Invoke a next middle.
			await _nextAsync.Invoke(context);
		}
		// By default - process URL if not override it.
		else if (ApiResponseHandleStrategy.Cyvatra == _settings.DefaultStrategy)
		{
			await ProcessLikeCyvatraAsync(context);
		}
	}

	private async Task ProcessLikeCyvatraAsync(HttpContext context)
	{
		// The real body stream is kept so it can be restored before the final envelope is written.
		var defaultBody = context.Response.Body;

		await using var stream = new MemoryStream();
		using var reader = new StreamReader(stream, System.Text.Encoding.Default);
		try
		{
			// Downstream output is buffered in memory so it can be inspected and rewritten.
			context.Response.Body = stream;

			// ReSharper disable once AccessToDisposedClosure
			await _nextAsync.Invoke(context);

			// Downstream writes leave the position at the end, so it is rewound before reading.
			reader.BaseStream.Seek(0, SeekOrigin.Begin);
			var content = await reader.ReadToEndAsync();
			var statusCode = context.Response.StatusCode;

			// I. Correct responses - any 2-xx status.
			// 		1. The request has been successfully received and accepted.
			if (statusCode >= 200 && statusCode <= 299)
			{
				await CompleteApiResponseAsync(context, statusCode, defaultBody, content, false);
			}
			// 		2. The request was correct, but could not be processed due to logic errors.
			//		   Note: Use the `LogicErrorResponseException` exception here.
			else if (StatusCodes.Status422UnprocessableEntity == statusCode)
			{
				// Only 422 gets the logic-error envelope; every other non-2xx code becomes an HTTP
				// error envelope.
				await CompleteLogicErrorResponse(context, defaultBody, content);
			}
			// 		3. Any HTTP error.
			else
			{
				await CompleteHttpErrorResponse(context, defaultBody, content);
			}
		}
		catch (HttpErrorResponseException exception)
		{
			await CompleteApiResponseAsync(context, exception, defaultBody);
		}
		catch (LogicErrorResponseException exception)
		{
			await CompleteApiResponseAsync(context, exception, defaultBody);
		}
		// II. Something failures throw exceptions (`Status Code`: 500).
		//		1. Base `Exception`.
		//		2. Default .NET errors e.g. KeyNotFoundException.
		//		3. Other.
		catch (Exception exception)
		{
			// If has exception - put it into log.
			await HandleExceptionAsync(context.Request.Path, exception);
			// The reply only carries a generic Internal Server Error; the exception itself goes
			// just to the reporters.
			var factory = new ResponsesAsExceptionsFactory(context);
			var response = factory.InternalServerError();
			
			await CompleteApiResponseAsync(context, response, defaultBody);
		}
	}

	private async Task CompleteLogicErrorResponse(
		HttpContext context, Stream defaultBody, string content)
	{
		var response = context.Response;

		// Was marked as CYVATRA.
		if (true == response.IsMarkedAsCyvatra())
		{
			await CompleteApiResponseAsync(context, response.StatusCode, defaultBody, content, true);
		}
		// Wan`t marked as CYVATRA.
		else
		{
			// An unmarked 422 body is dropped and replaced by a generic logic error with code -1.
			var logicResponse = new LogicErrorResponse(-1, null, null, null)
			{
				TraceId = context.PrepareTraceIdentifier()
			};

			await CompleteApiResponseAsync(context, logicResponse, defaultBody);
		}
	}

	private async Task CompleteHttpErrorResponse(
		HttpContext context, Stream defaultBody, string content)
	{
		var response = context.Response;

		// Was marked as CYVATRA.
		if (true == response.IsMarkedAsCyvatra())
		{
			await CompleteApiResponseAsync(context, response.StatusCode, defaultBody, content, true);
		}
		// Wan`t marked as CYVATRA.
		else
		{
			var statusCode = (System.Net.HttpStatusCode)response.StatusCode;
			// The unmarked body goes into data as a JSON object, or as its text when it is not one.
			object data;
			try
			{
				data = Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(content);
			}
			catch (Newtonsoft.Json.JsonException)
			{
				data = content;
			}

			var httpResponse = new HttpErrorResponse
			{
				TraceId = context.PrepareTraceIdentifier(),

				StatusCode = statusCode,
				StatusCodeAsString = statusCode.ToString(),

				Data = data
			};
			await CompleteApiResponseAsync(context, httpResponse, defaultBody);
		}
	}

	private async Task HandleExceptionAsync(PathString path, Exception exception)
	{
		// With no reporters registered the exception is only turned into a 500 reply.
		var reporters = _provider.GetServices<IBugReporter>();
		if (!reporters.Any())
		{
			return;
		}

		var routeName = path.Value ?? string.Empty;
		var tasks = new List<Task>();

		try
		{
			foreach (var reporter in reporters)
			{
				// Reporters run concurrently; a failure in any of them is dropped here, so the
				// 500 reply is still written.
				var task = reporter.ProcessExceptionAsync(routeName, exception);
				tasks.Add(task);		
			}

			await Task.WhenAll(tasks);
		}
		catch (Exception)
		{
			// A reporter's own failure is not reported again.
		}
	}

	private Task CompleteApiResponseAsync(
		HttpContext context, LogicErrorResponseException exception, Stream defaultBody)
	{
		var response = exception.Response;

		return CompleteApiResponseAsync(context, response, defaultBody);
	}

	private Task CompleteApiResponseAsync(
		HttpContext context, LogicErrorResponse response, Stream defaultBody)
	{
		// Set trace identifier.
		if (string.IsNullOrWhiteSpace(response.TraceId))
		{
			response.TraceId = context.PrepareTraceIdentifier();
		}

		// Prepare `Content`.
		var content = response.ToString();

		// Complete response.
		return CompleteApiResponseAsync(context, StatusCodes.Status422UnprocessableEntity, defaultBody, content, true);
	}

	private Task CompleteApiResponseAsync(
		HttpContext context, HttpErrorResponseException exception, Stream defaultBody)
	{
		var response = exception.Response;

		return CompleteApiResponseAsync(context, response, defaultBody);
	}

	private Task CompleteApiResponseAsync(
		HttpContext context, HttpErrorResponse response, Stream defaultBody)
	{
		// Set trace identifier.
		if (string.IsNullOrWhiteSpace(response.TraceId))
		{
			response.TraceId = context.PrepareTraceIdentifier();
		}

		// Prepare `StatusCode`.
		var statusCode = (int)response.StatusCode;
		// Prepare `Content`.
		var content = response.ToString();

		// Complete response.
		return CompleteApiResponseAsync(context, statusCode, defaultBody, content, true);
	}

	private static Task CompleteApiResponseAsync(HttpContext context,
		int statusCode, Stream defaultBody, string content, bool needChangeContentType = true)
	{
		// Add TraceId into heads.
		var traceId = context.PrepareTraceIdentifier();
		context.Response.AddTraceId(traceId);

		return CompleteApiResponseAsync(context.Response, statusCode, defaultBody, content, needChangeContentType);
	}

	private static async Task CompleteApiResponseAsync(HttpResponse response,
		int statusCode, Stream body, string content, bool needChangeContentType)
	{
		// The original stream is restored first so the content goes to the client, not into the
		// buffer.
		response.Body = body;
		response.StatusCode = statusCode;

		// Update `Content-Type' in response against `application/json`.
		if (string.IsNullOrWhiteSpace(response.ContentType) || needChangeContentType)
		{
			response.ContentType = "application/json";
		}

		// Mark response as formatted.
		if (response.IsMarkedAsCyvatra() == false)
		{
			response.MarkAsCyvatra();
		}

		// Update content.
		if (string.IsNullOrWhiteSpace(content))
		{
			// If nothing - remove body.
			response.Headers["Content-Length"] = "0";
		}
		else
		{
			// Update Length.
			response.Headers.Remove("Content-Length");

			// Override content.
			await response.WriteAsync(content);
		}
	}
}

/*
 * Builds two in-process test servers that wire the library as a real web app would: controllers,
 * the protocol, a fluent validation filter, an in-memory database and bug reporters. The two
 * servers differ in their URL settings and reporters. Each is seeded and started once, when the
 * class is first used, and the tests then reach it only through the returned HttpClient. Helpers
 * read a response into a parsed JSON body and a single header value. The controller and models
 * below supply one endpoint for each case the tests check.
 */
using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations;
using System.Net;
using Cyvatra.Libraries.CSharp.Abstractions.Reports;
using Cyvatra.Libraries.CSharp.Api.Abstractions.Models;
using Cyvatra.Libraries.CSharp.Api.Abstractions.Models.LogicErrors;
using Cyvatra.Libraries.CSharp.Api.Abstractions.Models.LogicErrors.Old;
using Cyvatra.Libraries.CSharp.Api.Abstractions.Models.Settings;
using Cyvatra.Libraries.CSharp.Api.Filters;
using Cyvatra.Libraries.CSharp.Api.Filters.ContentType;
using Cyvatra.Libraries.CSharp.Api.Filters.GenericFluentValidation;
using Cyvatra.Libraries.CSharp.Api.Implementations;
using FluentValidation;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Models = Cyvatra.Libraries.CSharp.Api.Abstractions.Models;

namespace Cyvatra.Libraries.CSharp.Api.Tests;

/// <summary>
/// The web app the tests call: the library wired as a web app wires it, on a test server.
/// </summary>
public static class TestApp
{
	/// <summary>
	/// Declared before Client because static initializers run in text order: Client reads these two
	/// reporters when it starts, and they would still be null if declared later.
	/// </summary>
	public static readonly RecordingReporter[] Reporters = { new(), new() };

	// Processes every URL but the ignored ones and hands failures to two reporters and one that fails.
	public static readonly HttpClient Client = Start(settings => settings.IgnoreUrls = new[] { "^/raw" },
		Reporters[0], new FailingReporter(), Reporters[1]);

	// Processes only the applied URLs and has no reporter.
	public static readonly HttpClient ApplyOnlyClient = Start(settings =>
	{
		// Together with an apply list, this makes the server process only URLs that match a
		// pattern, so URLs outside /api and /raw are left alone.
		settings.DefaultStrategy = ApiResponseHandleStrategy.Default;
		settings.ApplyUrls = new[] { "^/api", "^/raw" };
		settings.IgnoreUrls = new[] { "^/raw" };
	});

	public static async Task<(HttpResponseMessage Response, JToken Body)> FetchAsync(this HttpClient client, string url) =>
		await ReadAsync(await client.GetAsync(url));

	public static async Task<(HttpResponseMessage Response, JToken Body)> ReadAsync(HttpResponseMessage response)
	{
		var content = await response.Content.ReadAsStringAsync();
		// An empty body, as with 204 or 202, yields null instead of a JToken.Parse failure.
		return (response, content.Length == 0 ? null : JToken.Parse(content));
	}

	public static string Header(this HttpResponseMessage response, string name) =>
		response.Headers.TryGetValues(name, out var values) ? values.Single() : null;

	private static HttpClient Start(Action<ApiResponseHandlerSettings> configure, params IBugReporter[] reporters)
	{
		var builder = WebApplication.CreateBuilder();
		builder.WebHost.UseTestServer();
		// The controllers live in the test assembly rather than the entry assembly, so it is added
		// as an application part.
		builder.Services.AddControllers().AddApplicationPart(typeof(TestApp).Assembly);
		builder.Services.AddCyvatraApiProtocol(configure);
		builder.Services.AddGenericFluentValidationFilter();
		builder.Services.AddSingleton<IValidator<NewItem>, NewItemValidator>();
		// The name is fixed once per server and captured by the lambda, so every DbContext of this
		// server sees the same store, while the two servers never share one. A fresh Guid inside
		// the lambda would give each context an empty database.
		var database = Guid.NewGuid().ToString();
		builder.Services.AddDbContext<ItemsDb>(options => options.UseInMemoryDatabase(database));
		foreach (var reporter in reporters)
		{
			// The element type of the array is IBugReporter, so each reporter is registered under
			// that interface, in the order given.
			builder.Services.AddSingleton(reporter);
		}

		var app = builder.Build();
		app.UseCyvatraApiProtocol();
		app.MapControllers();

		// DbContext is scoped, so seeding needs its own scope. The 25 items must be saved before
		// the server starts taking requests.
		using (var scope = app.Services.CreateScope())
		{
			var db = scope.ServiceProvider.GetRequiredService<ItemsDb>();
			db.Items.AddRange(TestController.Numbers.Select(number => new Item { Id = number }));
			db.SaveChanges();
		}

		app.Start();
		return app.GetTestClient();
	}
}

public sealed class RecordingReporter : IBugReporter
{
	/// <summary>
	/// A concurrent queue, because requests handled at the same time may report at the same time.
	/// </summary>
	public ConcurrentQueue<(string Route, Exception Exception)> Reports { get; } = new();

	public Task ProcessExceptionAsync(string routeName, Exception exception)
	{
		Reports.Enqueue((routeName, exception));
		return Task.CompletedTask;
	}
}

public sealed class FailingReporter : IBugReporter
{
	/// <summary>
	/// Fails through a faulted task rather than a synchronous throw.
	/// </summary>
	public Task ProcessExceptionAsync(string routeName, Exception exception) =>
		Task.FromException(new InvalidOperationException("Reporter down"));
}

public class Item
{
	public int Id { get; set; }
}

public class ItemsDb(DbContextOptions<ItemsDb> options) : DbContext(options)
{
	public DbSet<Item> Items => Set<Item>();
}

public class NewItem
{
	public string Name { get; set; }
}

public class NewItemValidator : AbstractValidator<NewItem>
{
	public NewItemValidator() => RuleFor(item => item.Name).NotEmpty();
}

[ApiController]
[Route("api")]
public class TestController(ItemsDb db) : BaseApiController
{
	/// <summary>
	/// The same 1 to 25 fill both the in-memory paging endpoints and the seeded database, so sync
	/// and async endpoints give the same pages.
	/// </summary>
	public static readonly int[] Numbers = Enumerable.Range(1, 25).ToArray();

	public static readonly LogicError First = new(1, "first", "First.");

	public static readonly LogicError Second = new(2, "second", "Second.");

	[HttpGet("mvc/{kind}")]
	public ActionResult Mvc(string kind, [FromQuery, Range(0, 9)] int digit) => kind switch
	{
		"ok" => Ok(new { name = "plain" }),
		"not-found" => NotFound(),
		"unprocessable" => UnprocessableEntity(new { name = "dropped" }),
		_ => StatusCode(409, "not json"),
	};

	[HttpGet("throw/{kind}")]
	public ActionResult Throw(string kind)
	{
		// Typed as Exception, so the factory's HTTP and logic exceptions and a plain exception all
		// leave the action through the same throw.
		Exception exception = kind switch
		{
			"http" => Responses.Exceptions.Forbidden("No entry."),
			"logic" => Responses.Exceptions.LogicError(3, "three", "Three."),
			_ => new InvalidOperationException("Boom"),
		};
		throw exception;
	}

	[HttpGet("success/{kind}")]
	public ActionResult Success(string kind) => kind switch
	{
		"ok" => Responses.Ok(new { name = "ok" }),
		"created" => Responses.Created(IdContainer.From(5)),
		"accepted" => Responses.Accepted(),
		"no-content" => Responses.NoContent(),
		_ => Responses.CustomSuccessResponse(HttpStatusCode.PartialContent, new[] { 1, 2 }),
	};

	[HttpGet("http-error/{kind}")]
	public ActionResult HttpError(string kind) => kind switch
	{
		"bad-request" => Responses.BadRequest("Bad.", new { field = "name" }),
		"unauthorized" => Responses.Unauthorized(),
		"forbidden" => Responses.Forbidden(),
		"not-found" => Responses.NotFound("Nowhere."),
		"internal" => Responses.InternalServerError(),
		_ => Responses.CustomHttpError(HttpStatusCode.Conflict),
	};

#pragma warning disable CS0618 // The obsolete container is still served.
	[HttpGet("logic/{kind}")]
	public ActionResult Logic(string kind) => kind switch
	{
		"fields" => Responses.LogicError(1, "first", "First.", 10),
		"with-data" => Responses.LogicError(First, 10),
		"params" => Responses.LogicError(First, Second),
		"list" => Responses.LogicError(new List<LogicError> { First, Second }),
		"set" => Responses.LogicError(new LogicErrorsSet(LogicError.Ok, First, Second)),
		"container" => Responses.LogicError(new LogicErrorContainer(First, Second)),
		_ => Responses.LogicError(new LogicErrorsSet()),
	};
#pragma warning restore CS0618

	[HttpGet("content-type"), HttpGet("/raw/content-type"), ContentType("text/plain")]
	public ActionResult PlainText() => Responses.Ok("text");

	[HttpGet("custom-content-type"), HttpGet("/raw/custom-content-type"), CustomContentType("text/csv")]
	public ActionResult Csv() => Responses.Ok("a,b");

	[HttpGet("selection")]
	public ActionResult Selection([FromQuery] Models.Selection.SelectParameters parameters) =>
		Responses.Ok(Implementations.Selection.SelectResult.Build(Numbers, parameters, number => number));

	[HttpGet("selection/async")]
	public async Task<ActionResult> SelectionAsync([FromQuery] Models.Selection.SelectParameters parameters) =>
		Responses.Ok(await Implementations.Selection.SelectResult.BuildAsync(db.Items.OrderBy(item => item.Id), parameters, item => item.Id));

	[HttpGet("selection/composite-async")]
	public async Task<ActionResult> SelectionCompositeAsync([FromQuery] Models.Selection.SelectParameters parameters) =>
		Responses.Ok(await Implementations.Selection.SelectResult.BuildCompositeAsync(db.Items.OrderBy(item => item.Id), parameters, items => items.Select(item => item.Id)));

	[HttpGet("select-result")]
	public ActionResult SelectResult([FromQuery] Models.SelectResult.SelectParameters parameters) =>
		Responses.Ok(Implementations.SelectResult.SelectResult.Build(Numbers, parameters, number => number));

	[HttpGet("select-result/async")]
	public async Task<ActionResult> SelectResultAsync([FromQuery] Models.SelectResult.SelectParameters parameters) =>
		Responses.Ok(await Implementations.SelectResult.SelectResult.BuildAsync(db.Items.OrderBy(item => item.Id), parameters, item => item.Id));

	[HttpPost("items"), ValidateFluently<NewItem>]
	public ActionResult Add(NewItem item) => Responses.Created(IdContainer.From(item.Name));
}

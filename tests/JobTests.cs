/*
 * Calls the test app over HTTP and checks, for each job in turn, the status code, the protocol
 * headers and the JSON body that the protocol writes. The tests cover success results, HTTP
 * errors, logic errors, thrown replies, paging, content types and validation. Some tests build
 * replies, error sets and result objects directly and never start a request. They share the static
 * clients from TestApp, so every test runs against the same two servers and the same recording
 * reporters.
 */
using System.Net;
using System.Net.Http.Json;
using Cyvatra.Libraries.CSharp.Api.Abstractions.Models;
using Cyvatra.Libraries.CSharp.Api.Abstractions.Models.LogicErrors;
using Cyvatra.Libraries.CSharp.Api.Abstractions.Models.LogicErrors.Old;
using Cyvatra.Libraries.CSharp.Api.Implementations.Accessors;
using Cyvatra.Libraries.CSharp.Api.Implementations.Accessors.Old;
using Cyvatra.Libraries.CSharp.Api.Implementations.Responses.Factory;
using FluentValidation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using static Cyvatra.Libraries.CSharp.Api.Tests.TestController;

namespace Cyvatra.Libraries.CSharp.Api.Tests;

#pragma warning disable CS0618 // The obsolete classes are jobs too.

/// <summary>
/// One test for each job in the jobs list, in its order.
/// </summary>
public class JobTests
{
	/// <summary>
	/// Processes every URL except those under /raw and reports failures, so most tests use it.
	/// </summary>
	private static readonly HttpClient Client = TestApp.Client;

	[Fact]
	public async Task ProtocolMiddlewareMarksRepliesAndWrapsUnmarkedErrors()
	{
		// FetchAsync returns the response with its body already parsed to a JToken, which lets the
		// test read fields by their snake_case names.
		var (ok, okBody) = await Client.FetchAsync("/api/mvc/ok");
		Assert.Equal("{\"name\":\"plain\"}", okBody.ToString(Formatting.None));
		// A processed reply carries the protocol version header and a Trace-Id header, even when
		// the body is the controller's own object left unwrapped.
		Assert.Equal("3.0", ok.Header("Cyvatra-Protocol-Version"));
		Assert.False(string.IsNullOrEmpty(ok.Header("Trace-Id")));

		var (notFound, body) = await Client.FetchAsync("/api/mvc/not-found");
		Assert.Equal(HttpStatusCode.NotFound, notFound.StatusCode);
		// The trace ID in an error body must match the header, so a client can tie a body to its
		// request.
		Assert.Equal(notFound.Header("Trace-Id"), (string)body["trace_id"]);
		Assert.Equal(404, (int)body["status_code"]);
		Assert.Equal("NotFound", (string)body["status_code_as_string"]);
		Assert.Equal(JTokenType.Null, body["message"].Type);
		// The body of MVC's plain NotFound() ends up in data, which is why data.status is 404
		// while message stays null.
		Assert.Equal(404, (int)body["data"]["status"]);
	}

	[Fact]
	public async Task SettingsChooseWhichUrlsAreProcessed()
	{
		static bool IsProcessed(HttpResponseMessage response) => response.Header("Cyvatra-Protocol-Version") is not null;

		// With the Default strategy, ApplyOnlyClient processes a URL only when it matches an apply
		// pattern and no ignore pattern.
		Assert.True(IsProcessed(await TestApp.ApplyOnlyClient.GetAsync("/api/nowhere")));
		// The ignore list wins over the apply list.
		Assert.False(IsProcessed(await TestApp.ApplyOnlyClient.GetAsync("/raw/nowhere")));
		// Neither list: the Default strategy leaves it, the Cyvatra strategy processes it.
		Assert.False(IsProcessed(await TestApp.ApplyOnlyClient.GetAsync("/other/nowhere")));
		// Client has no apply list, so every URL not ignored is processed, including /other.
		Assert.True(IsProcessed(await Client.GetAsync("/other/nowhere")));
		Assert.False(IsProcessed(await Client.GetAsync("/raw/nowhere")));
	}

	[Fact]
	public async Task ThrownRepliesKeepTheirBodiesAndFailuresAreReported()
	{
		// A thrown HTTP error keeps its own status and message rather than becoming a 500.
		var (forbidden, httpBody) = await Client.FetchAsync("/api/throw/http");
		Assert.Equal(HttpStatusCode.Forbidden, forbidden.StatusCode);
		Assert.Equal(forbidden.Header("Trace-Id"), (string)httpBody["trace_id"]);
		Assert.Equal("No entry.", (string)httpBody["message"]);

		var (logic, logicBody) = await Client.FetchAsync("/api/throw/logic");
		Assert.Equal(HttpStatusCode.UnprocessableEntity, logic.StatusCode);
		Assert.Equal(logic.Header("Trace-Id"), (string)logicBody["trace_id"]);
		Assert.Equal("three", (string)logicBody["code_as_string"]);

		// A plain exception becomes a 500 with the protocol's error body.
		var (failure, failureBody) = await Client.FetchAsync("/api/throw/plain");
		Assert.Equal(HttpStatusCode.InternalServerError, failure.StatusCode);
		Assert.Equal(500, (int)failureBody["status_code"]);
		Assert.Equal("Internal Server Error", (string)failureBody["status_code_as_string"]);
		// A reporter that fails keeps neither the reply nor the other reporters from their work.
		Assert.All(TestApp.Reporters, reporter => Assert.Contains(reporter.Reports,
			report => report.Route == "/api/throw/plain" && report.Exception.Message == "Boom"));
	}

	[Fact]
	public async Task SuccessResultsWriteTheStatusAndTheData()
	{
		// Each case is a route kind, the expected status and the exact raw body; an empty string
		// means no body, as with 202 and 204.
		foreach (var (kind, status, body) in new[]
		{
			("ok", 200, "{\"name\":\"ok\"}"), ("created", 201, "{\"id\":5}"), ("accepted", 202, ""),
			("no-content", 204, ""), ("custom", 206, "[1,2]"),
		})
		{
			var response = await Client.GetAsync($"/api/success/{kind}");
			Assert.Equal(status, (int)response.StatusCode);
			Assert.Equal(body, await response.Content.ReadAsStringAsync());
		}
	}

	[Fact]
	public async Task HttpErrorResultsWriteTheHttpErrorBody()
	{
		// A null message means the helper was called without one, so the body's message field must
		// be null.
		foreach (var (kind, status, statusAsString, message) in new[]
		{
			("bad-request", 400, "Bad Request", "Bad."), ("unauthorized", 401, "Unauthorized", null),
			("forbidden", 403, "Forbidden", null), ("not-found", 404, "Not Found", "Nowhere."),
			("internal", 500, "Internal Server Error", null), ("custom", 409, "Conflict", null),
		})
		{
			var (response, body) = await Client.FetchAsync($"/api/http-error/{kind}");
			Assert.Equal(status, (int)response.StatusCode);
			Assert.Equal(response.Header("Trace-Id"), (string)body["trace_id"]);
			Assert.Equal(status, (int)body["status_code"]);
			Assert.Equal(statusAsString, (string)body["status_code_as_string"]);
			Assert.Equal(message, (string)body["message"]);
		}

		// A second request reads the data object passed to BadRequest; the loop above checks only
		// the fields that all cases share.
		var (_, badRequest) = await Client.FetchAsync("/api/http-error/bad-request");
		Assert.Equal("name", (string)badRequest["data"]["field"]);
	}

	[Fact]
	public async Task LogicErrorResultsWriteTheTopErrorAndAllErrors()
	{
		// Each case lists the data value and the error codes expected in errors. Only the cases
		// built from a single error carry data (10); the others send several errors and no data.
		foreach (var (kind, data, codes) in new[]
		{
			("fields", 10, new[] { 1 }), ("with-data", 10, new[] { 1 }), ("params", 0, new[] { 1, 2 }),
			("list", 0, new[] { 1, 2 }), ("set", 0, new[] { 1, 2 }), ("container", 0, new[] { 1, 2 }),
		})
		{
			var (response, body) = await Client.FetchAsync($"/api/logic/{kind}");
			Assert.Equal(HttpStatusCode.UnprocessableEntity, response.StatusCode);
			Assert.Equal(response.Header("Trace-Id"), (string)body["trace_id"]);
			Assert.Equal(1, (int)body["code"]);
			Assert.Equal("First.", (string)body["message"]);
			// A null data token casts to a null int?, which the ?? maps to 0 so it can be compared
			// with the case value.
			Assert.Equal(data, (int?)body["data"] ?? 0);
			// In every case the top error is code 1, and errors lists all of them in order. For
			// the set case this means the leading LogicError.Ok is dropped.
			Assert.Equal(codes, body["errors"].Select(error => (int)error["code"]));
		}
	}

	[Fact]
	public void ExceptionsCarryTheSameReplies()
	{
		var exceptions = new ResponsesFactory().Exceptions;

		// The message is built from the type name Item and the ID 5.
		Assert.Equal("Not found Item with ID (#5) not found.", exceptions.NotFound<Item>(5).Response.Message);
		Assert.Equal(HttpStatusCode.Unauthorized, exceptions.Unauthorized().Response.StatusCode);

		var logic = exceptions.LogicError(new LogicErrorsSet(First, Second)).Response;
		Assert.Equal(First.Code, logic.Code);
		Assert.Equal(First.Message, logic.Message);
		// Here, unlike in the JSON bodies above, the exception's response lists only the errors
		// after the top one.
		Assert.Equal(new[] { Second }, logic.Errors);
	}

	[Fact]
	public void LogicErrorSetsKeepTheirErrorsInOrder()
	{
		// A set that holds only LogicError.Ok counts as OK, and Ok is its top error.
		var set = new LogicErrorsSet(LogicError.Ok);
		Assert.True(set.IsOk);
		Assert.False(set.HasErrors);
		Assert.Equal(LogicError.Ok, set.TopError);

		set += First;
		// Add with a second argument stores data with that error; the test reads it back from
		// Errors[1] as an IdContainer.
		set.Add(Second, IdContainer.From(7));
		Assert.False(set.IsOk);
		Assert.True(set.HasErrors);
		Assert.Equal(First, set.TopError);
		Assert.Equal(new[] { 1, 2 }, set.Errors.Select(error => error.Code));
		Assert.Equal(7, ((IdContainer)set.Errors[1].Data).Id);

		// Both implicit conversions drop LogicError.Ok, as fromArray shows by keeping First and
		// Second only.
		LogicErrorsSet fromError = Second;
		LogicErrorsSet fromArray = new[] { First, LogicError.Ok, Second };
		Assert.Equal(new[] { Second }, fromError.Errors);
		Assert.Equal(new[] { First, Second }, fromArray.Errors);

		// The container also skips Ok, so Second, the first real error added, becomes its top
		// error.
		var container = new LogicErrorContainer(LogicError.Ok) + Second;
		container.Add(First, IdContainer.From(8));
		Assert.True(container.HasErrors);
		Assert.Equal(Second, container.TopError);
		Assert.Equal(8, ((IdContainer)container.Errors[1].Data).Id);
	}

	[Fact]
	public void OperationResultsCarryDataAndErrors()
	{
		var set = new LogicErrorsSet();
		// The accessor shares the set passed in, so adding through the accessor shows up in set as
		// well.
		var accessor = new ResultAccessor<string>("data", set);
		Assert.True(accessor.IsOk);

		accessor.Add(First);
		Assert.True(set.HasErrors);
		Assert.Equal("data", accessor.Data);
		Assert.Equal(First, accessor.TopError);

		// An error-only result has null data and keeps the errors in the order given.
		var failed = ResultWithErrors.From<string>(First, Second);
		Assert.True(failed.HasErrors);
		Assert.Null(failed.Data);
		Assert.Equal(new[] { First, Second }, failed.Errors);

		var succeeded = ResultWithErrors.FromResult("data");
		Assert.True(succeeded.IsOk);
		Assert.Equal("data", succeeded.Data);
	}

	[Theory]
	[InlineData("/api/selection")]
	[InlineData("/api/selection/async")]
	[InlineData("/api/selection/composite-async")]
	[InlineData("/api/select-result")]
	[InlineData("/api/select-result/async")]
	public async Task SelectionPagesTheItems(string url)
	{
		// The expected numbers: take 3 and skip 20 over 25 items give 3 elements (21 to 23), 9
		// pages (25 / 3 rounded up), page 7, and a next page 8 at skip 23. This fits page = skip /
		// take + 1 with integer division (20 / 3 = 6).
		var (_, body) = await Client.FetchAsync(url + "?take=3&skip=20");
		Assert.Equal("{\"count\":3,\"total_count\":25,\"page\":7,\"total_pages\":9,\"next_page\":{\"page\":8,\"take\":3,\"skip\":23}}",
			body["pagination"].ToString(Formatting.None));
		Assert.Equal(new[] { 21, 22, 23 }, body["elements"].ToObject<int[]>());

		// With both flags false, the two fields are still in the body but are null.
		var (_, bare) = await Client.FetchAsync(url + "?take=3&skip=20&need_elements=false&need_pagination=false");
		Assert.Equal(JTokenType.Null, bare["elements"].Type);
		Assert.Equal(JTokenType.Null, bare["pagination"].Type);
	}

	[Fact]
	public async Task ContentTypeAttributesSetTheReplyContentType()
	{
		var plain = await Client.GetAsync("/api/content-type");
		Assert.Equal("text/plain", plain.Content.Headers.ContentType.MediaType);
		// The body is JSON-encoded even when the content type is text/plain, hence the quotes.
		Assert.Equal("\"text\"", await plain.Content.ReadAsStringAsync());

		var csv = await Client.GetAsync("/api/custom-content-type");
		Assert.Equal("text/csv", csv.Content.Headers.ContentType.MediaType);

		// An ignored URL: the result has written its body and sent the headers when the filter resumes.
		var rawPlain = await Client.GetAsync("/raw/content-type");
		// Both checks also pass on an ignored URL, where the protocol does not process the reply.
		Assert.Equal("text/plain", rawPlain.Content.Headers.ContentType.MediaType);
		Assert.Equal("\"text\"", await rawPlain.Content.ReadAsStringAsync());
		var rawCsv = await Client.GetAsync("/raw/custom-content-type");
		Assert.Equal("text/csv", rawCsv.Content.Headers.ContentType.MediaType);
	}

	[Fact]
	public async Task FluentValidationFilterRefusesAnInvalidModel()
	{
		// The body is JSON, so the model binds from it; the ValidateFluently filter then runs
		// NewItemValidator.
		var (invalid, body) = await TestApp.ReadAsync(await Client.PostAsJsonAsync("/api/items", new { name = "" }));
		Assert.Equal(HttpStatusCode.BadRequest, invalid.StatusCode);
		// Validation errors are keyed by the property name Name, each key holding a list of
		// messages.
		Assert.Equal("'Name' must not be empty.", (string)body["data"]["Name"].Single());

		var (created, id) = await TestApp.ReadAsync(await Client.PostAsJsonAsync("/api/items", new { name = "Lamp" }));
		Assert.Equal(HttpStatusCode.Created, created.StatusCode);
		// The action sends the name back as the ID, so id is the string "Lamp".
		Assert.Equal("Lamp", (string)id["id"]);
	}

	[Fact]
	public void MustBeUuidFailsOnAnythingButAGuid()
	{
		var validator = new InlineValidator<NewItem>();
		// The same property gets two rules, one with the default message and one with a custom
		// message, so an invalid value yields two errors in rule order.
		validator.RuleFor(item => item.Name).MustBeUuid();
		validator.RuleFor(item => item.Name).MustBeUuid("Give a uuid.");

		Assert.True(validator.Validate(new NewItem { Name = Guid.NewGuid().ToString() }).IsValid);
		Assert.Equal(new[] { "Name should be uuid.", "Give a uuid." },
			validator.Validate(new NewItem { Name = "lamp" }).Errors.Select(error => error.ErrorMessage));
	}
}

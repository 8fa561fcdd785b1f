/*
 * Checks the edge cases beneath the jobs: error replies the protocol did not make, a failure with
 * no reporter, the bounds of paging, empty error sets and the wording of not-found messages.
 * Requests go through the shared TestApp clients. The paging and exception checks call the library
 * directly, so they need no server.
 */
using System.Net;
using Cyvatra.Libraries.CSharp.Api.Abstractions.Models.LogicErrors;
using Cyvatra.Libraries.CSharp.Api.Abstractions.Models.Selection;
using Cyvatra.Libraries.CSharp.Api.Implementations.Responses.Factory;
using Cyvatra.Libraries.CSharp.Api.Implementations.Selection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Cyvatra.Libraries.CSharp.Api.Tests;

/// <summary>
/// The rules, branches and error paths that the jobs rest on.
/// </summary>
public class RuleTests
{
	private static readonly HttpClient Client = TestApp.Client;

	[Fact]
	public async Task UnmarkedErrorRepliesBecomeProtocolBodies()
	{
		// A route that matches no endpoint still gets a protocol body, but with no data, since
		// nothing was written.
		var (routing, routingBody) = await Client.FetchAsync("/api/nowhere");
		Assert.Equal(HttpStatusCode.NotFound, routing.StatusCode);
		Assert.Equal("NotFound", (string)routingBody["status_code_as_string"]);
		Assert.Equal(JTokenType.Null, routingBody["data"].Type);

		// digit=42 fails Range(0, 9), so ApiController's automatic validation answers 400 before
		// the action runs, and its error list lands in data.errors.
		var (automatic, automaticBody) = await Client.FetchAsync("/api/mvc/ok?digit=42");
		Assert.Equal(HttpStatusCode.BadRequest, automatic.StatusCode);
		Assert.Equal(400, (int)automaticBody["status_code"]);
		Assert.NotNull(automaticBody["data"]["errors"]["digit"]);

		// An unmarked 422 loses its body to the logic error with code -1.
		var (unprocessable, logicBody) = await Client.FetchAsync("/api/mvc/unprocessable");
		Assert.Equal(HttpStatusCode.UnprocessableEntity, unprocessable.StatusCode);
		Assert.Equal(unprocessable.Header("Trace-Id"), (string)logicBody["trace_id"]);
		Assert.Equal(-1, (int)logicBody["code"]);
		Assert.Equal(JTokenType.Null, logicBody["data"].Type);

		// An unmarked error body that is not a JSON object keeps its status and goes into data as text.
		var (notJson, notJsonBody) = await Client.FetchAsync("/api/mvc/conflict");
		// StatusCode(409, "not json") writes a bare string, which the test expects to go into data
		// as text.
		Assert.Equal(HttpStatusCode.Conflict, notJson.StatusCode);
		Assert.Equal(409, (int)notJsonBody["status_code"]);
		Assert.Equal("not json", (string)notJsonBody["data"]);
		// An error status that is not an exception is not reported as a failure.
		Assert.All(TestApp.Reporters, reporter => Assert.DoesNotContain(reporter.Reports, report => report.Route == "/api/mvc/conflict"));
	}

	[Fact]
	public async Task AFailureWithNoReporterStillAnswers500()
	{
		// ApplyOnlyClient registers no reporter, yet the failure must still turn into a 500 body.
		var (failure, body) = await TestApp.ApplyOnlyClient.FetchAsync("/api/throw/plain");
		Assert.Equal(HttpStatusCode.InternalServerError, failure.StatusCode);
		Assert.Equal("Internal Server Error", (string)body["status_code_as_string"]);
	}

	[Fact]
	public void PaginationCountsPagesAndClampsTakeAndSkip()
	{
		// Each page element is multiplied by 10, so a value shows which item it came from: 210 is
		// item 21.
		static SelectResult<int> Select(int count, int take, int skip, int minimumTake = 1) =>
			SelectResult.BuildComposite(Enumerable.Range(1, count), new SelectParameters { Take = take, Skip = skip },
				page => page.Select(number => number * 10).ToArray(), minimumTake);

		// A partial last page.
		var last = Select(25, 10, 20);
		// Skip 20 and take 10 over 25 items leave 5 on page 3 of 3.
		Assert.Equal((5, 3, 3), (last.Pagination.Count, last.Pagination.Page, last.Pagination.TotalPages));
		Assert.Equal(new[] { 210, 220, 230, 240, 250 }, last.Elements);

		// A skip past the end.
		var past = Select(25, 10, 30);
		// Skip 30 is past the end: no elements, yet the page number still follows from skip (30 /
		// 10 + 1 = 4).
		Assert.Equal((0, 4, 3), (past.Pagination.Count, past.Pagination.Page, past.Pagination.TotalPages));
		Assert.Empty(past.Elements);

		// No items: no pages.
		Assert.Equal(0, Select(0, 10, 0).Pagination.TotalPages);

		// Take and skip are held within their bounds.
		var clamped = Select(250, 250, -5);
		// Take 250 is capped at 100, and skip -5 is raised to 0, so the next page starts at 100
		// and the first element is item 1 (10).
		Assert.Equal((100, 100), (clamped.Pagination.Count, clamped.Pagination.NextPage.Skip));
		Assert.Equal(10, clamped.Elements.First());
		// A take of 0 is raised to the given minimum of 5.
		Assert.Equal(5, Select(25, 0, 0, minimumTake: 5).Pagination.Count);
		// With a minimum of 0, the expected count is still 1, so the take never falls below 1.
		Assert.Equal(1, Select(25, 0, 0, minimumTake: 0).Pagination.Count);
	}

	[Fact]
	public async Task AnEmptyErrorSetIsNoError()
	{
		var (empty, body) = await Client.FetchAsync("/api/logic/empty");
		// An empty set answers 204 with no body, and ReadAsync turns that empty body into null.
		Assert.Equal(HttpStatusCode.NoContent, empty.StatusCode);
		Assert.Null(body);

		var exceptions = new ResponsesFactory().Exceptions;
		// The exception factory refuses a set that holds no real error.
		Assert.Throws<ArgumentException>(() => exceptions.LogicError(new LogicErrorsSet(LogicError.Ok)));
	}

	[Fact]
	public void NotFoundMessagesTakeTheGivenEntityOrMessage()
	{
		var exceptions = new ResponsesFactory().Exceptions;

		// The second argument replaces the type name in the message, while a named message
		// replaces the whole text.
		Assert.Equal("Not found Lamp with ID (#5) not found.", exceptions.NotFound<Item>(5, "Lamp").Response.Message);
		Assert.Equal("Gone.", exceptions.NotFound<Item>(5, message: "Gone.").Response.Message);
	}
}

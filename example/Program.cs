/*
 * Runs a small web app that puts MVC controllers behind the response protocol, with the protocol's
 * services registered before the build and its middleware added before the controllers are mapped.
 * One controller serves an in-memory list of items that can be paged, fetched by ID and appended
 * to, and it answers through the Responses helpers.
 */
using Cyvatra.Libraries.CSharp.Api.Abstractions.Models;
using Cyvatra.Libraries.CSharp.Api.Abstractions.Models.LogicErrors;
using Cyvatra.Libraries.CSharp.Api.Abstractions.Models.Selection;
using Cyvatra.Libraries.CSharp.Api.Implementations;
using Cyvatra.Libraries.CSharp.Api.Implementations.Selection;
using Microsoft.AspNetCore.Mvc;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddControllers();
builder.Services.AddCyvatraApiProtocol();

var app = builder.Build();
app.UseCyvatraApiProtocol();
app.MapControllers();
app.Run();

public record Item(int Id, string Name);

[Route("items")]
public class ItemsController : BaseApiController
{
	/// <summary>
	/// Static, so every request shares it, and each action locks on it because List&lt;T&gt; does
	/// not support concurrent reads and writes. It starts with IDs 1 to 25.
	/// </summary>
	private static readonly List<Item> Items = Enumerable.Range(1, 25).Select(id => new Item(id, $"Item {id}")).ToList();

	private static readonly LogicError NameIsBlank = new(1, "name_is_blank", "An item needs a name.");

	[HttpGet]
	public ActionResult List([FromQuery] SelectParameters parameters)
	{
		lock (Items)
		{
			// ToArray copies the list under the lock, so paging works on a snapshot that later
			// additions cannot change.
			return Responses.Ok(SelectResult.Build(Items.ToArray(), parameters, item => item));
		}
	}

	[HttpGet("{id:int}")]
	public ActionResult Get(int id)
	{
		lock (Items)
		{
			// An unknown ID is not returned as a result: the not-found exception is thrown, and
			// the protocol turns it into the reply.
			return Responses.Ok(Items.Find(item => item.Id == id) ?? throw Responses.Exceptions.NotFound<Item>(id));
		}
	}

	[HttpPost]
	public ActionResult Add([FromQuery] string name)
	{
		if (string.IsNullOrWhiteSpace(name))
		{
			return Responses.LogicError(NameIsBlank);
		}

		lock (Items)
		{
			// The new ID is one past the current count, so after the 25 seeded items the first one
			// added gets 26.
			var item = new Item(Items.Count + 1, name);
			Items.Add(item);
			return Responses.Created(IdContainer.From(item.Id));
		}
	}
}

using Cyvatra.Libraries.CSharp.Api.Implementations.Responses.Factory;
using Microsoft.AspNetCore.Mvc;


namespace Cyvatra.Libraries.CSharp.Api.Implementations;

public class BaseApiController : ControllerBase
{
	public BaseApiController()
	{
	}


	private ResponsesFactory _responses;

	// The factory is built on first use, once the framework has given the controller its HttpContext.
	public ResponsesFactory Responses => _responses ??= new ResponsesFactory(HttpContext);
}

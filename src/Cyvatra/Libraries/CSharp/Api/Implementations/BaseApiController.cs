using Cyvatra.Libraries.CSharp.Api.Implementations.Responses.Factory;
using Microsoft.AspNetCore.Mvc;


namespace Cyvatra.Libraries.CSharp.Api.Implementations;

public class BaseApiController : ControllerBase
{
	public BaseApiController()
	{
		// The factory takes the HttpContext available at construction time.
		Responses = new ResponsesFactory(HttpContext);
	}


	public ResponsesFactory Responses { get; }
}

using Microsoft.AspNetCore.Mvc.Filters;

public class ContentTypeFilter : IAsyncResultFilter
{
    private readonly string _contentType;

    public ContentTypeFilter(string contentType)
    {
        _contentType = contentType;
    }

    async Task IAsyncResultFilter.OnResultExecutionAsync(ResultExecutingContext context, ResultExecutionDelegate next)
    {
        // A result that writes its body sends the headers while it runs, so the content type is then
        // set just before they go out.
        var response = context.HttpContext.Response;
        var resultExecuted = false;
        response.OnStarting(() =>
        {
            if (!resultExecuted) response.ContentType = _contentType;
            return Task.CompletedTask;
        });

        // Otherwise it is set only after the result has executed, so it overrides whatever the
        // executed result wrote.
        ResultExecutedContext resultContext;
        try
        {
            resultContext = await next();
        }
        finally
        {
            resultExecuted = true;
        }

        if (!response.HasStarted)
            resultContext.HttpContext.Response.ContentType = _contentType;
    }
}

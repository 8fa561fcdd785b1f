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
        // The content type is set only after the result has executed, so it overrides whatever the
        // executed result wrote.
        var resultContext = await next();

        resultContext.HttpContext.Response.ContentType = _contentType;
    }
}

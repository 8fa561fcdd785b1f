using Cyvatra.Libraries.CSharp.Api.Filters.ContentType;
using Microsoft.AspNetCore.Mvc.Filters;

public class ContentTypeFilter : IAsyncResultFilter
{
    private readonly string _contentType;

    public ContentTypeFilter(string contentType)
    {
        _contentType = contentType;
    }

    // Sets the content type exactly as the custom content type filter does.
    Task IAsyncResultFilter.OnResultExecutionAsync(ResultExecutingContext context, ResultExecutionDelegate next) =>
        new CustomContentTypeFilter(_contentType).OnResultExecutionAsync(context, next);
}

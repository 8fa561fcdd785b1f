using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Cyvatra.Libraries.CSharp.Api.Filters.ContentType;

/// <summary>
/// Фильтр определения типа ответа
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class CustomContentTypeAttribute : TypeFilterAttribute
{
    /// <summary>
    /// TypeFilterAttribute builds the filter per use and passes contentType to its constructor via
    /// Arguments.
    /// </summary>
    public CustomContentTypeAttribute(string contentType) : base(typeof(CustomContentTypeFilter))
    {
        Arguments = new object[] { contentType };
    }
}

public sealed class CustomContentTypeFilter : IAsyncResultFilter
{
    private readonly string _contentType;

    /// <summary>
    /// Создает новый экземпляр класса <see cref="CustomContentTypeFilter" />
    /// </summary>
    public CustomContentTypeFilter(string contentType)
    {
        _contentType = contentType;
    }

    public async Task OnResultExecutionAsync(ResultExecutingContext context, ResultExecutionDelegate next)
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

        // Otherwise it is set after the result has executed, so it overrides whatever the
        // result itself set.
        try
        {
            await next();
        }
        finally
        {
            resultExecuted = true;
        }
        if (!response.HasStarted)
            response.ContentType = _contentType;
    }
}

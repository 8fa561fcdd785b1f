/*
 * Method attribute that makes MVC build a ContentTypeFilter with the given content type as its
 * constructor argument.
 */
using Microsoft.AspNetCore.Mvc;

namespace Cyvatra.Libraries.CSharp.Api.Filters;

[AttributeUsage(AttributeTargets.Method)]
public class ContentTypeAttribute : TypeFilterAttribute
{
    public ContentTypeAttribute(string contentType) : base(typeof(ContentTypeFilter))
    {
        Arguments = new object[] { contentType };
    }
}

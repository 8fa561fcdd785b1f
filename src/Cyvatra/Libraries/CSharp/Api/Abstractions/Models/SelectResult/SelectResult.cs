/*
 * Response envelope pairing an optional pagination block with the page's elements; new instances
 * start with null pagination and no elements.
 */
using Newtonsoft.Json;

namespace Cyvatra.Libraries.CSharp.Api.Abstractions.Models.SelectResult;

public class SelectResult<T>
{
    public SelectResult()
    {
        Pagination = null;
        Elements = Array.Empty<T>();
    }

    [JsonProperty("pagination")]
    public SelectResultPagination Pagination { get; set; }

    [JsonProperty("elements")]
    public IEnumerable<T> Elements { get; set; }
}

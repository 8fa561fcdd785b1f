/*
 * Derives page metadata from a total count, page size and offset, and describes the request for
 * the following page; take is clamped to at least 1 and skip to at least 0 first.
 */
using Newtonsoft.Json;

namespace Cyvatra.Libraries.CSharp.Api.Abstractions.Models.SelectResult;

public class SelectResultPagination
{
    public SelectResultPagination(long totalCount, long take, long skip)
    {
        take = Math.Max(take, 1);
        skip = Math.Max(skip, 0);

        Count = Math.Min(take, Math.Max(0, totalCount - skip));
        TotalCount = totalCount;

        // Page is floored, so an offset inside a page rounds down: total 250, take 100, skip 150
        // gives count 100, page 2, and total pages 2 rounded up to 3.
        Page = (skip / take) + 1;
        TotalPages = TotalCount / take;

        if (TotalCount % take > 0)
        {
            ++TotalPages;
        }

        NextPage = new SelectResultPaginationNextPage(Page, take, skip);
    }

    [JsonProperty("count")]
    public long Count { get; set; }

    [JsonProperty("total_count")]
    public long TotalCount { get; set; }

    [JsonProperty("page")]
    public long Page { get; set; }

    [JsonProperty("total_pages")]
    public long TotalPages { get; set; }

    [JsonProperty("next_page")]
    public SelectResultPaginationNextPage NextPage { get; set; }

}


public class SelectResultPaginationNextPage
{
    public SelectResultPaginationNextPage(long page, long take, long skip)
    {
        // Advances one full take from the given skip with no check against TotalPages; from page
        // 2, skip 150, take 100 it gives page 3, skip 250.
        Page = page + 1;
        Take = take;
        Skip = skip + take;
    }

    [JsonProperty("page")]
    public long Page { get; set; }

    [JsonProperty("take")]
    public long Take { get; set; }

    [JsonProperty("skip")]
    public long Skip { get; set; }
}

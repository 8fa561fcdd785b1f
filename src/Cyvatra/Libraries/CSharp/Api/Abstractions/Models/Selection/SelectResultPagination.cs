using System;
using Newtonsoft.Json;

namespace Cyvatra.Libraries.CSharp.Api.Abstractions.Models.Selection;

/// <summary>
/// Объект для описания пагинации к SelectResult
/// </summary>
public class SelectResultPagination
{
    /// <summary>
    /// Создает новый экземпляр класса <see cref="SelectResultPagination" />
    /// </summary>
    /// <param name="totalCount">Общее количество элементов в коллекции</param>
    /// <param name="take">Количество элементов, которые необходимо отобрать</param>
    /// <param name="skip">Количество элементов, которые необходимо пропустить</param>
    public SelectResultPagination(long totalCount, long take, long skip)
    {
        // take is clamped to at least 1 to avoid division by zero; skip is clamped to at least 0.
        take = Math.Max(take, 1);
        skip = Math.Max(skip, 0);

        // Items on this page: totalCount 25, take 10, skip 20 gives min(10, 5) = 5; a skip past
        // the end gives 0.
        Count = Math.Min(take, Math.Max(0, totalCount - skip));
        TotalCount = totalCount;
        // Page is 1-based and rounds down for unaligned skips: skip 15, take 10 gives page 2.
        Page = skip / take + 1;
        // Ceiling division: 25 / 10 = 2, remainder 5 adds one, giving 3 pages; totalCount 0 gives
        // 0 pages.
        TotalPages = TotalCount / take;

        if (TotalCount % take > 0)
            TotalPages++;

        // NextPage is always filled in, even on the last page, so clients must compare Page with
        // TotalPages.
        NextPage = new(page: Page, take, skip);
    }

    /// <summary>
    /// Количество элементов в коллекции
    /// </summary>
    [JsonProperty("count")]
    public long Count { get; set; }

    /// <summary>
    /// Теоретически общее количество элементов в коллекции
    /// </summary>
    [JsonProperty("total_count")]
    public long TotalCount { get; set; }

    /// <summary>
    /// Текущая страница
    /// (вычисляется как skip / take + 1)
    /// </summary>
    [JsonProperty("page")]
    public long Page { get; set; }

    /// <summary>
    /// Теоретическое количество страниц в коллекции
    /// (вычисляется как totalCount / take с округлением вверх)
    /// </summary>
    [JsonProperty("total_pages")]
    public long TotalPages { get; set; }

    [JsonProperty("next_page")]
    public SelectResultPaginationNextPage NextPage { get; set; }
}

/// <summary>
/// Параметры запроса к следующей странице
/// </summary>
public class SelectResultPaginationNextPage
{
    public SelectResultPaginationNextPage(long page, long take, long skip)
    {
        // Advances one page from the clamped values: page 2, take 10, skip 10 gives page 3, skip
        // 20.
        Page = page + 1;
        Take = take;
        Skip = skip + take;
    }

    /// <summary>
    /// Номер следующей страницы
    /// </summary>
    [JsonProperty("page")]
    public long Page { get; set; }

    /// <summary>
    /// Срез элементов для следующей стрницы
    /// </summary>
    [JsonProperty("take")]
    public long Take { get; set; }

    /// <summary>
    /// Срез количества пропускаемых элементов
    /// </summary>
    [JsonProperty("skip")]
    public long Skip { get; set; }
}

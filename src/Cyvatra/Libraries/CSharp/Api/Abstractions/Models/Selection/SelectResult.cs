using System.Collections.Generic;
using Newtonsoft.Json;

namespace Cyvatra.Libraries.CSharp.Api.Abstractions.Models.Selection;

/// <summary>
/// Результат выборки
/// </summary>
/// <typeparam name="T">Тип возвращаемых записей</typeparam>
public class SelectResult<T>
{
    /// <summary>
    /// Создает новый экземпляр класса <see cref="SelectResult{T}" />
    /// </summary>
    public SelectResult()
    {
        // Pagination stays null unless set, and Elements starts as an empty array so it serializes
        // as [] rather than null.
        Pagination = null;
        Elements = new T[] { };
    } 

    /// <summary>
    /// Объект с информацией о пагинации
    /// </summary>
    [JsonProperty("pagination")]
    public SelectResultPagination Pagination { get; set; }

    /// <summary>
    /// Коллекция записей
    /// </summary>
    [JsonProperty("elements")]
    public IEnumerable<T> Elements { get; set; }
}

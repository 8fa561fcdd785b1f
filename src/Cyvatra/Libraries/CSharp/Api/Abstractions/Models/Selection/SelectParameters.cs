using Microsoft.AspNetCore.Mvc;
using Cyvatra.Libraries.CSharp.Abstractions.Api;

namespace Cyvatra.Libraries.CSharp.Api.Abstractions.Models.Selection;

/// <summary>
/// Параметры для запроса выборки
/// </summary>
public class SelectParameters : ISelectParameters
{
    /// <summary>
    /// Количество элементов, которые необходимо пропустить
    /// </summary>
    [FromQuery(Name = "skip")]
    public int Skip { get; set; }
    
    /// <summary>
    /// Количество элементов, которые необходимо отобрать
    /// </summary>
    [FromQuery(Name = "take")]
    public int Take { get; set; } = 100;

    /// <summary>
    /// Нужны ли в ответе элементы?
    /// </summary>
    [FromQuery(Name = "need_elements")]
    public bool NeedElements { get; set; } = true;

    /// <summary>
    /// Нужно ли отдавать информацию о пагинации?
    /// </summary>
    [FromQuery(Name = "need_pagination")]
    public bool NeedPagination { get; set; } = true;
}

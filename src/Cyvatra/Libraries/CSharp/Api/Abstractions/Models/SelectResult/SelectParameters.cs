/*
 * Binds paging options from the query string keys take, skip, need_elements and need_pagination,
 * defaulting to the first 100 items with both elements and pagination requested.
 */
using Cyvatra.Libraries.CSharp.Abstractions.Api;
using Microsoft.AspNetCore.Mvc;

namespace Cyvatra.Libraries.CSharp.Api.Abstractions.Models.SelectResult;

public class SelectParameters : ISelectParameters
{
    [FromQuery(Name = "take")]
    public int Take { get; set; } = 100;

    [FromQuery(Name = "skip")]
    public int Skip { get; set; } = 0;

    [FromQuery(Name = "need_elements")]
    public bool NeedElements { get; set; } = true;

    [FromQuery(Name = "need_pagination")]
    public bool NeedPagination { get; set; } = true;
}

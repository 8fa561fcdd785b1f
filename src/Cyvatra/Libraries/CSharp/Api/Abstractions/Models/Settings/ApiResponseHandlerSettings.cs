using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http;

namespace Cyvatra.Libraries.CSharp.Api.Abstractions.Models.Settings;

/// <summary>
/// Настройки для обработки ответов сервера
/// </summary>
public class ApiResponseHandlerSettings
{
    /// <summary>
    /// Регулярные выражения которым должен соответствовать путь запроса для обработки ответов
    /// </summary>
    public string[] ApplyUrls { get; set; }

    /// <summary>
    /// Регулярные выражения которым должен соответствовать путь запроса
    /// для пропуска обработки ответов
    /// </summary>
    public string[] IgnoreUrls { get; set; }

    /// <summary>
    /// Дефолтная стратегия обработки ответов
    /// </summary>
    public ApiResponseHandleStrategy DefaultStrategy { get; set; }

    /// <summary>
    /// Создает новый экземпляр класса <see cref="ApiResponseHandlerSettings" />
    /// </summary>
    public ApiResponseHandlerSettings()
    {
        // Both lists start null, so NeedIgnore and NeedProcess return false until patterns are
        // configured.
        ApplyUrls = null;
        IgnoreUrls = null;
        DefaultStrategy = ApiResponseHandleStrategy.Cyvatra;
    }
    
    internal bool NeedIgnore(HttpContext context) => Check(IgnoreUrls, context);

    internal bool NeedProcess(HttpContext context) => Check(ApplyUrls, context);

    private static bool Check(string[] regexs, HttpContext context)
    {
        // A null or empty list never matches anything.
        if (regexs is null || !regexs.Any())
            return false;
        
        var path = context.Request.Path;

        foreach (var pattern in regexs)
        {
            // Patterns are unanchored, so a match anywhere in the path counts, e.g. "api" matches
            // "/v1/api/x".
            if(Regex.IsMatch(path, pattern))
                return true;
        }

        return false;
    }
}

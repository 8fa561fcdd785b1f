using System.Diagnostics;
using Microsoft.AspNetCore.Http;

namespace Cyvatra.Libraries.CSharp.Api.Extensions;

/// <summary>
/// Расширения для класса контекста сессии
/// </summary>
internal static class HttpContext_Extensions
{
    /// <summary>
    /// Получает id логов, если он есть, иначе - генерирует новый
    /// </summary>
    /// <param name="context">Контекст сессии</param>
    /// <returns>id логов</returns>
    internal static string PrepareTraceIdentifier(this HttpContext context)
    {
        // Without a context there is no fallback id, so the trace id is an empty string.
        if (context is null) return string.Empty;

        // The Activity trace id takes priority so the response matches distributed traces; the
        // ASP.NET request id is used only when no activity exists.
        var opentelemetryTraceId = Activity.Current?.TraceId.ToString();
        return !string.IsNullOrWhiteSpace(opentelemetryTraceId) ? opentelemetryTraceId : context.TraceIdentifier;
    }
}

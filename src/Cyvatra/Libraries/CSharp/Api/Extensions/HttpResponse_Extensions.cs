using Microsoft.AspNetCore.Http;

namespace Cyvatra.Libraries.CSharp.Api.Extensions;

/// <summary>
/// Расширения для класса ответа сервера
/// </summary>
internal static class HttpResponse_Extensions
{
    private static readonly string _traceIdHeader = "Trace-Id";
    private static readonly string _cyvatraProtocolHeader = "Cyvatra-Protocol-Version";
    private static readonly string _cyvatraProtocolVersion = "3.0"; // Версия стандарта 3.0

    /// <summary>
    /// Проверяет, был ли отмечен ответ сервера в формате протокола
    /// </summary>
    /// <param name="response">Ответ сервера</param>
    internal static bool IsMarkedAsCyvatra(this HttpResponse response) => response.Headers.ContainsKey(_cyvatraProtocolHeader);

    /// <summary>
    /// Отмечает исходящий ответ сервера как соответствующий протоколу
    /// </summary>
    /// <param name="response">Ответ сервера</param>
    internal static void MarkAsCyvatra(this HttpResponse response) => response.Headers.Add(_cyvatraProtocolHeader, _cyvatraProtocolVersion);

    /// <summary>
    /// Снимает с ответа сервера отметку о соответствии протоколу
    /// </summary>
    /// <param name="response">Ответ сервера</param>
    internal static void UnmarkAsCyvatra(this HttpResponse response)
    {
        // Remove is only attempted when the header exists, so unmarking an unmarked response does
        // nothing.
        if (response.IsMarkedAsCyvatra())
            response.Headers.Remove(_cyvatraProtocolHeader);
    }

    /// <summary>
    /// Добавляет аттрибут с TraceId в заголовки ответа
    /// </summary>
    /// <param name="response">Ответ сервера</param>
    /// <param name="traceId">Trace id</param>
    internal static void AddTraceId(this HttpResponse response, string traceId)
    {
        // The old value is removed first because Headers.Add throws when the key already exists.
        if (response.Headers.ContainsKey(_traceIdHeader))
            response.Headers.Remove(_traceIdHeader);

        response.Headers.Add(_traceIdHeader, traceId);
    }
}

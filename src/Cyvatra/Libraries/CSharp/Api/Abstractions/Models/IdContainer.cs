using Newtonsoft.Json;

namespace Cyvatra.Libraries.CSharp.Api.Abstractions.Models;

/// <summary>
/// Контейнер ID записи
/// </summary>
public class IdContainer
{
    /// <summary>
    /// ID записи
    /// </summary>
    [JsonProperty("id")]
    public object Id { get; set; }
    
    /// <summary>
    /// Инициализирует новый экземпляр контейнера на основе ID 
    /// </summary>
    /// <param name="id">ID записи</param>
    public static IdContainer From(object id) =>
        new() { Id = id };
}

/*
 * Carries one business error as a serializable code, text code, message and optional payload, with
 * Ok (code 0, text "Ok") as the success marker. Record value equality lets callers compare any
 * error directly against Ok.
 */
using Newtonsoft.Json;

namespace Cyvatra.Libraries.CSharp.Api.Abstractions.Models.LogicErrors;

public sealed record LogicError
{
    public LogicError(
        int code = -1,
        string? codeAsString = null,
        string? message = null,
        object? data = null)
    {
        Code = code;
        CodeAsString = codeAsString;
        Message = message;
        Data = data;
    }

    public LogicError(
        LogicError source,
        object? data) : this(
        source.Code,
        source.CodeAsString,
        source.Message,
        data)
    {
    }

    public static LogicError Ok => new(0, "Ok");

    [JsonProperty("code")]
    public int Code { get; set; }

    [JsonProperty("code_as_string")]
    public string? CodeAsString { get; set; }

    [JsonProperty("message")]
    public string? Message { get; set; }

    [JsonProperty("data")]
    public object? Data { get; set; }

    public override int GetHashCode()
    {
        // Data is left out of the hash, so errors that differ only by payload share a hash while
        // the record's Equals still treats them as unequal.
        return HashCode.Combine(Code, CodeAsString, Message);
    }
}

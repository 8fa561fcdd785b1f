/*
 * Default starts at 1, so the zero default value matches no member.
 */
namespace Cyvatra.Libraries.CSharp.Api.Abstractions.Models.Settings;

public enum ApiResponseHandleStrategy
{
    Default = 1,

    Cyvatra,
}

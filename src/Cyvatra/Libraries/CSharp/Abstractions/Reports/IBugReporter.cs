namespace Cyvatra.Libraries.CSharp.Abstractions.Reports;

/// <summary>
/// Receives the exceptions that the API response handler turns into 500 replies.
/// </summary>
public interface IBugReporter
{
	Task ProcessExceptionAsync(string routeName, Exception exception);
}

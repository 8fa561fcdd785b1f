namespace Cyvatra.Libraries.CSharp.Abstractions.Api;

/// <summary>
/// Parameters of a paged select request.
/// </summary>
public interface ISelectParameters
{
	int Take { get; }

	int Skip { get; }

	bool NeedElements { get; }

	bool NeedPagination { get; }
}

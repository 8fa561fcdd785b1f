/*
 * Builds a paged response from a sequence or an EF Core query. Take and skip are clamped first.
 * The total count is read only when pagination is requested, and one page is fetched and converted
 * only when elements are requested. The synchronous overloads leave the page sequence
 * unmaterialized, while the async ones run CountAsync and ToArrayAsync as separate queries and
 * convert the fetched array. Overloads differ in whether the converter maps one item or the whole
 * page.
 */
using Microsoft.EntityFrameworkCore;
using Cyvatra.Libraries.CSharp.Api.Abstractions.Models.SelectResult;
using Cyvatra.Libraries.CSharp.Abstractions.Api;

namespace Cyvatra.Libraries.CSharp.Api.Implementations.SelectResult;

public static class SelectResult
{
    /// <summary>
    /// Maps each page item through converter via Select, so conversion stays lazy, and delegates to
    /// BuildComposite.
    /// </summary>
    public static SelectResult<TExport> Build<TEntity, TExport>(
        IEnumerable<TEntity> collection,
        ISelectParameters parameters,
        Func<TEntity, TExport> converter,
        int minimumTake = 1,
        int maximumTake = 100
    )
    {
        return BuildComposite(
            collection,
            parameters,
            elements => elements.Select(converter),
            minimumTake,
            maximumTake
        );
    }

    public static SelectResult<TExport> BuildComposite<TEntity, TExport>(
        IEnumerable<TEntity> collection,
        ISelectParameters parameters,
        Func<IEnumerable<TEntity>, IEnumerable<TExport>> converter,
        int minimumTake = 1,
        int maximumTake = 100
    )
    {
        // Elements is set to null, overriding the constructor's empty array, so a response that
        // did not ask for elements carries null rather than an empty list.
        var result = new SelectResult<TExport>()
        {
            Pagination = null,
            Elements = null
        };
        var take = PrepareTake(parameters, minimumTake, maximumTake);
        var skip = PrepareSkip(parameters);

        if (parameters.NeedPagination)
        {
            // The sequence is enumerated here for the count and again below for the page.
            var totalCount = collection.Count();
            result.Pagination = new SelectResultPagination(totalCount: totalCount, take, skip);
        }

        if (parameters.NeedElements)
        {
            var elements = collection.Skip(skip).Take(take);
            // The converter receives the unmaterialized Skip/Take sequence, so no items are read
            // until the result is enumerated, unless the converter forces it.
            result.Elements = converter(elements);
        }

        return result;
    }

    public static int PrepareTake(ISelectParameters parameters, int minimumTake, int maximumTake)
    {
        var take = parameters.Take;

        // A take below minimumTake is raised to it; e.g. take 0, minimum 1 gives 1.
        if (take < minimumTake)
        {
            take = minimumTake;
        }

        // A take above maximumTake is cut down to it; e.g. take 500, maximum 100 gives 100.
        if (take > maximumTake)
        {
            take = maximumTake;
        }

        // Keeps take at least 1 even when minimumTake or maximumTake is zero or negative.
        return Math.Max(take, 1);
    }

    /// <summary>
    /// Negative offsets become 0; any other skip is returned unchanged.
    /// </summary>
    public static int PrepareSkip(ISelectParameters parameters)
    {
        var skip = parameters.Skip;

        if (skip < 0)
        {
            skip = 0;
        }

        return Math.Max(skip, 0);
    }

    public static async Task<SelectResult<TExport>> BuildAsync<TEntity, TExport>(
        IQueryable<TEntity> collection,
        ISelectParameters parameters,
        Func<TEntity, TExport> converter,
        int minimumTake = 1,
        int maximumTake = 100
    )
    {
        var result = new SelectResult<TExport>()
        {
            Pagination = null,
            Elements = null
        };
        
        var take = PrepareTake(parameters, minimumTake, maximumTake);
        var skip = PrepareSkip(parameters);

        if (parameters.NeedPagination)
        {
            // The count and the page fetch are two separate awaited queries on the same
            // IQueryable.
            var totalCount = await collection.CountAsync();
            result.Pagination = new SelectResultPagination(totalCount: totalCount, take, skip);
        }

        if (parameters.NeedElements)
        {
            // The page is materialized first and converted in memory, so the converter does not
            // have to be translatable by the query provider.
            var elements = await collection.Skip(skip).Take(take).ToArrayAsync();
            result.Elements = elements.Select(e => converter(e)).ToArray();
        }

        return result;
    }

    /// <summary>
    /// Adapts a synchronous whole-page converter by wrapping its result in a completed task and
    /// calling the async-converter overload.
    /// </summary>
    public static Task<SelectResult<TExport>> BuildCompositeAsync<TEntity, TExport>(
        IQueryable<TEntity> collection,
        ISelectParameters parameters,
        Func<IReadOnlyCollection<TEntity>, IEnumerable<TExport>> converter,
        int minimumTake = 1,
        int maximumTake = 100
    )
    {
        return BuildCompositeAsync(
            collection,
            parameters,
            elements => Task.FromResult(converter(elements)),
            minimumTake,
            maximumTake
        );
    }

    /// <summary>
    /// The converter receives the fetched page as an array and is awaited before its exports are
    /// stored.
    /// </summary>
    public static async Task<SelectResult<TExport>> BuildCompositeAsync<TEntity, TExport>(
        IQueryable<TEntity> collection,
        ISelectParameters parameters,
        Func<IReadOnlyCollection<TEntity>, Task<IEnumerable<TExport>>> asyncConverter,
        int minimumTake = 1,
        int maximumTake = 100
    )
    {
        var result = new SelectResult<TExport>()
        {
            Pagination = null,
            Elements = null
        };

        var take = PrepareTake(parameters, minimumTake, maximumTake);
        var skip = PrepareSkip(parameters);

        if (parameters.NeedPagination)
        {
            var totalCount = await collection.CountAsync();
            result.Pagination = new SelectResultPagination(totalCount: totalCount, take, skip);
        }

        if (parameters.NeedElements)
        {
            var elements = await collection.Skip(skip).Take(take).ToArrayAsync();
            result.Elements = await asyncConverter(elements);
        }

        return result;
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyvatra.Libraries.CSharp.Abstractions.Api;
using Cyvatra.Libraries.CSharp.Api.Abstractions.Models.Selection;
using Microsoft.EntityFrameworkCore;


namespace Cyvatra.Libraries.CSharp.Api.Implementations.Selection;

public static class SelectResult
{
	/// <summary>
	/// Builds response for select request.
	/// </summary>
	/// <typeparam name="TEntity">Native type.</typeparam>
	/// <typeparam name="TExport">Export type.</typeparam>
	/// <param name="collection">Native collection.</param>
	/// <param name="parameters">Select parameters.</param>
	/// <param name="converter">Collection converter.</param>
	/// <param name="minimumTake">Minimum taking value.</param>
	/// <param name="maximumTake">Maximum taking value.</param>
	/// <returns>Select result.</returns>
	public static SelectResult<TExport> Build<TEntity, TExport>(IEnumerable<TEntity> collection,
		ISelectParameters parameters, Func<TEntity, TExport> converter, int minimumTake = 1, int maximumTake = 100)
	{
		// The per-element converter is lifted to a whole-sequence converter so both overloads
		// share one paging path.
		return
			BuildComposite(collection,
				parameters,
				elements => elements.Select(converter),
				minimumTake, maximumTake);
	}


	/// <summary>
	/// Builds response for select request.
	/// </summary>
	/// <typeparam name="TEntity">Native type.</typeparam>
	/// <typeparam name="TExport">Export type.</typeparam>
	/// <param name="collection">Native collection.</param>
	/// <param name="parameters">Select parameters.</param>
	/// <param name="converter">Collection converter.</param>
	/// <param name="minimumTake">Minimum taking value.</param>
	/// <param name="maximumTake">Maximum taking value.</param>
	/// <returns>Select result.</returns>
	public static SelectResult<TExport> BuildComposite<TEntity, TExport>(IEnumerable<TEntity> collection,
		ISelectParameters parameters, Func<IEnumerable<TEntity>, IEnumerable<TExport>> converter,
		int minimumTake = 1, int maximumTake = 100)
	{
		var result = new SelectResult<TExport>
		{
			Pagination = null,

			Elements = null
		};

		// Example: Take 250 and Skip -3 with defaults give take 100 and skip 0.
		var take = PrepareTake(parameters, minimumTake, maximumTake);
		var skip = PrepareSkip(parameters);

		// Prepare pagination.
		if (parameters.NeedPagination)
		{
			// Counted over the whole collection, before skip and take, so the total covers all
			// rows, not just this page.
			var count = collection.Count();

			result.Pagination = new SelectResultPagination(count, take, skip);
		}

		// Prepare content if needed.
		if (parameters.NeedElements)
		{
			// Skip and Take are deferred, so the converter gets a lazy sequence and enumerating it
			// walks the collection again.
			var elements =
				collection
					.Skip(skip)
					.Take(take);
			
			result.Elements = converter(elements);
		}

		return result;
	}


	/// <summary>
	/// Examples with 1..100: take 0 becomes 1, 250 becomes 100, 40 stays 40. The final Max keeps
	/// the result at least 1 even when minimumTake is zero or negative.
	/// </summary>
	public static int PrepareTake(ISelectParameters parameters, int minimumTake, int maximumTake)
	{
		var take = parameters.Take;

		// Can't be less than `N`.
		if (take < minimumTake)
		{
			take = minimumTake;
		}

		// Can't be more than `N`.
		if (take > maximumTake)
		{
			take = maximumTake;
		}

		return System.Math.Max(take, 1);
	}

	/// <summary>
	/// A negative skip becomes 0; any non-negative value is used unchanged.
	/// </summary>
	public static int PrepareSkip(ISelectParameters parameters)
	{
		var skip = parameters.Skip;

		// Can't be less than `N`.
		if (skip < 0)
		{
			skip = 0;
		}

		return System.Math.Max(skip, 0);
	}


	/// <summary>
	/// Builds response for select request.
	/// </summary>
	/// <typeparam name="TEntity">Native type.</typeparam>
	/// <typeparam name="TExport">Export type.</typeparam>
	/// <param name="collection">Native collection.</param>
	/// <param name="parameters">Select parameters.</param>
	/// <param name="converter">Collection converter.</param>
	/// <param name="minimumTake">Minimum taking value.</param>
	/// <param name="maximumTake">Maximum taking value.</param>
	/// <returns>Select result.</returns>
	public static async Task<SelectResult<TExport>> BuildAsync<TEntity, TExport>(IQueryable<TEntity> collection,
		ISelectParameters parameters, Func<TEntity, TExport> converter, int minimumTake = 1, int maximumTake = 100)
	{
		var result = new SelectResult<TExport>
		{
			Pagination = null,

			Elements = null
		};

		var take = PrepareTake(parameters, minimumTake, maximumTake);
		var skip = PrepareSkip(parameters);


		// Prepare pagination.
		if (parameters.NeedPagination)
		{
			// The count and the page are two separate queries, so rows changed between them can
			// make the total disagree with the page.
			var count = await collection.CountAsync();

			result.Pagination = new SelectResultPagination(count, take, skip);
		}

		// Prepare content if needed.
		if (parameters.NeedElements)
		{
			// The page is materialized before conversion so the converter runs in memory and is
			// never translated into the query.
			var elements =
				await
					collection
						.Skip(skip)
						.Take(take)
						.ToArrayAsync();

			// ToArray fixes the converted page so serializing it does not run the converter again.
			result.Elements = elements.Select(e => converter(e)).ToArray();
		}

		return result;
	}

	/// <summary>
	/// Builds response for select request.
	/// </summary>
	/// <typeparam name="TEntity">Native type.</typeparam>
	/// <typeparam name="TExport">Export type.</typeparam>
	/// <param name="collection">Native collection.</param>
	/// <param name="parameters">Select parameters.</param>
	/// <param name="converter">Collection converter.</param>
	/// <param name="minimumTake">Minimum taking value.</param>
	/// <param name="maximumTake">Maximum taking value.</param>
	/// <returns>Select result.</returns>
	public static Task<SelectResult<TExport>> BuildCompositeAsync<TEntity, TExport>(IQueryable<TEntity> collection,
		ISelectParameters parameters, Func<IReadOnlyCollection<TEntity>, IEnumerable<TExport>> converter,
		int minimumTake = 1, int maximumTake = 100)
	{
		// A synchronous converter is adapted through Task.FromResult to reuse the async overload.
		return
			BuildCompositeAsync(collection,
				parameters,
				elements =>
					Task.FromResult(converter(elements)),
				minimumTake, maximumTake);
	}

	/// <summary>
	/// Builds response for select request.
	/// </summary>
	/// <typeparam name="TEntity">Native type.</typeparam>
	/// <typeparam name="TExport">Export type.</typeparam>
	/// <param name="collection">Native collection.</param>
	/// <param name="parameters">Select parameters.</param>
	/// <param name="asyncConverter">Collection converter.</param>
	/// <param name="minimumTake">Minimum taking value.</param>
	/// <param name="maximumTake">Maximum taking value.</param>
	/// <returns>Select result.</returns>
	public static async Task<SelectResult<TExport>> BuildCompositeAsync<TEntity, TExport>(IQueryable<TEntity> collection,
		ISelectParameters parameters, Func<IReadOnlyCollection<TEntity>, Task<IEnumerable<TExport>>> asyncConverter,
		int minimumTake = 1, int maximumTake = 100)
	{
		var result = new SelectResult<TExport>
		{
			Pagination = null,

			Elements = null
		};

		var take = PrepareTake(parameters, minimumTake, maximumTake);
		var skip = PrepareSkip(parameters);

		// Prepare pagination.
		if (parameters.NeedPagination)
		{
			var count = await collection.CountAsync();

			result.Pagination = new SelectResultPagination(count, take, skip);
		}

		// Prepare content if needed.
		if (parameters.NeedElements)
		{
			var elements =
				await
					collection
						.Skip(skip)
						.Take(take)
						.ToArrayAsync();
			
			// The converter receives the materialized array as IReadOnlyCollection, so it can
			// count or walk it repeatedly without another query.
			result.Elements = await asyncConverter(elements);
		}

		return result;
	}
}

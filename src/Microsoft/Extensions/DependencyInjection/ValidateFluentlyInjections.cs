/*
 * Registers the open generic ValidateFluentlyFilter type as scoped, so each closed form resolves
 * once per scope.
 */
using Cyvatra.Libraries.CSharp.Api.Filters.GenericFluentValidation;


namespace Microsoft.Extensions.DependencyInjection;

public static class ValidateFluentlyInjections
{
	public static IServiceCollection AddGenericFluentValidationFilter(this IServiceCollection services)
	{
		services.AddScoped(typeof(ValidateFluentlyFilter<>));

		return services;
	}
}

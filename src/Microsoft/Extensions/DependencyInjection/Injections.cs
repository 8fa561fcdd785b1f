/*
 * Registers the API response settings as a singleton and adds ApiResponseHandler to the request
 * pipeline.
 */
using System;
using Cyvatra.Libraries.CSharp.Api.Abstractions.Models.Settings;
using Cyvatra.Libraries.CSharp.Api.Implementations;
using Microsoft.AspNetCore.Builder;


namespace Microsoft.Extensions.DependencyInjection;

public static class Injections
{
	public static IServiceCollection AddCyvatraApiProtocol(this IServiceCollection services)
	{
		return services.AddCyvatraApiProtocol(null);
	}

	public static IServiceCollection AddCyvatraApiProtocol(this IServiceCollection services, Action<ApiResponseHandlerSettings> action)
	{
		var settings = new ApiResponseHandlerSettings
		{
			ApplyUrls = null,
			IgnoreUrls = null
		};

		// The callback runs once here, before the settings instance is registered; the
		// parameterless overload passes null, which keeps both URL lists null.
		action?.Invoke(settings);
		services.AddSingleton(settings);

		return services;
	}

	public static IApplicationBuilder UseCyvatraApiProtocol(this IApplicationBuilder builder)
	{
		// The handler resolves its settings from the provider, so AddCyvatraApiProtocol must be
		// registered before this runs.
		builder.UseMiddleware<ApiResponseHandler>();

		// Returns the same builder so calls can be chained.
		return builder;
	}
}

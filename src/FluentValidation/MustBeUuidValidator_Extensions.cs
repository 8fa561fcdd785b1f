/*
 * Adds a rule that passes only when Guid.TryParse accepts the string, with a default message
 * naming the property.
 */
using System;
using FluentValidation;


namespace FluentValidation;

public static class MustBeUuidValidator_Extensions
{
	public static IRuleBuilderOptions<T, string> MustBeUuid<T>(this IRuleBuilder<T, string> ruleBuilder, string message = null)
	{
		message ??= "{PropertyName} should be uuid.";

		return ruleBuilder
			.Must(e => Guid.TryParse(e, out _))
			.WithMessage(message);
	
	}
}

using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using FluentValidation;
using Microsoft.Extensions.Logging;

namespace Cyvatra.Libraries.CSharp.Api.Filters.GenericFluentValidation;

/// <summary>
/// Аттрибут, задачей которого является валидация принимаемой аргументом конечного метода
/// с помощью FluentValidation-модели
/// </summary>
/// <typeparam name="T">Тип валидируемой модели</typeparam>
public class ValidateFluentlyAttribute<T> : ServiceFilterAttribute
{
    /// <summary>
    /// Создает новый экземпляр класса <see cref="ValidateFluentlyAttribute{T}" />
    /// </summary>
    public ValidateFluentlyAttribute() : base(typeof(ValidateFluentlyFilter<T>))
    {
    }
}

/// <summary>
/// Фильтр, задачей которого является валидация принимаемой аргументом конечного метода
/// с помощью FluentValidation-модели
/// </summary>
/// <inheritdoc cref="IAsyncActionFilter" />
public sealed class ValidateFluentlyFilter<T> : IAsyncActionFilter
{
    private readonly IValidator<T> _validator;

    /// <param name="validator">FluentValidation-модель для валидации</param>
    /// <param name="logger">Провайдер созданий логгера</param>
    public ValidateFluentlyFilter(IValidator<T> validator, ILogger<ValidateFluentlyFilter<T>> logger)
    {
        // The logger is accepted for DI resolution but not kept.
        _validator = validator;
    }

    public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        // Only the first argument assignable to T is validated; any further arguments of that type
        // are skipped.
        var model = context.ActionArguments.Values.OfType<T>().FirstOrDefault();
        // A missing or null model is not treated as invalid; the action runs and its own binding
        // rules apply.
        if (model is null)
        {
            await next();
            return;
        }

        // Validation runs before next(), so an invalid model short-circuits the action entirely.
        var result = await _validator.ValidateAsync(model);
        if (!result.IsValid)
        {
            // Returns a plain 400 with the property-to-messages dictionary, not the protocol error
            // body, and without the protocol header.
            context.Result = new BadRequestObjectResult(result.ToDictionary());
            return;
        }

        await next();
    }
}

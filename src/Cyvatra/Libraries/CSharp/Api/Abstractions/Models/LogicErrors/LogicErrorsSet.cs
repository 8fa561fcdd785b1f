/*
 * Collects logic errors in insertion order and always starts with one Ok entry. Status queries
 * filter out every entry equal to Ok. Errors come in through the Add overloads, the + operator, or
 * implicit conversion from a single error or an array.
 */
namespace Cyvatra.Libraries.CSharp.Api.Abstractions.Models.LogicErrors;

public sealed class LogicErrorsSet
{
    private readonly List<LogicError> _errors;

    public LogicErrorsSet()
    {
        _errors = new List<LogicError>();
        // The seed keeps IsOk true and TopError returning Ok while the set holds no real errors.
        Add(LogicError.Ok);
    }

    public LogicErrorsSet(
        params LogicError[] errors) : this(errors.AsEnumerable())
    {
    }

    public LogicErrorsSet(
        IEnumerable<LogicError> errors) : this()
    {
        Add(errors);
    }

    public bool IsOk => _errors.All(e =>
        LogicError.Ok == e);

    public bool HasErrors => _errors.Any(e =>
        LogicError.Ok != e);

    public LogicError TopError
    {
        get
        {
            // Takes the first non-Ok entry in insertion order and falls back to a fresh Ok when
            // only Ok entries exist.
            var error = _errors.FirstOrDefault(e =>
                LogicError.Ok != e);

            return null != error
                ? error
                : LogicError.Ok;
        }
    }

    public LogicError[] Errors => _errors
        .Where(e => LogicError.Ok != e)
        .ToArray();

    public void Add(params LogicError[] errors)
    {
        Add(errors.AsEnumerable());
    }

    public void Add(IEnumerable<LogicError>? errors)
    {
        if (null == errors)
        {
            return;
        }

        _errors.AddRange(errors);
    }

    public void Add(LogicError error, IdContainer id)
    {
        // The id becomes the copy's Data, so a non-null id makes the copy unequal to Ok even when
        // error is Ok.
        Add(new LogicError(error, id));
    }


    public static LogicErrorsSet Ok => new(LogicError.Ok);

    /// <summary>
    /// Mutates and returns the left operand instead of building a new set, so += also changes every
    /// other reference to the same set.
    /// </summary>
    public static LogicErrorsSet operator +(
        LogicErrorsSet container,
        LogicError error)
    {
        container.Add(error);
        return container;
    }


    public static implicit operator LogicErrorsSet(LogicError error)
    {
        return new LogicErrorsSet(error);
    }

    public static implicit operator LogicErrorsSet(LogicError[] errors)
    {
        return new LogicErrorsSet(errors);
    }
}

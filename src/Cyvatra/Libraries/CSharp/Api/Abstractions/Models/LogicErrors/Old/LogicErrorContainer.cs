/*
 * Older counterpart of LogicErrorsSet with the same behaviour: an Ok-seeded list, status queries
 * that ignore entries equal to Ok, and the same Add overloads and + operator. It has no implicit
 * conversions.
 */
namespace Cyvatra.Libraries.CSharp.Api.Abstractions.Models.LogicErrors.Old;

[Obsolete("This is obsolete class. Use `LogicErrorsSet` instead.")]
public sealed class LogicErrorContainer
{
    private readonly List<LogicError> _errors;

    public LogicErrorContainer()
    {
        _errors = new List<LogicError>();
        Add(LogicError.Ok);
    }

    public LogicErrorContainer(
        params LogicError[] errors) : this(
        errors.AsEnumerable())
    {
    }

    public LogicErrorContainer(
        IEnumerable<LogicError> errors) : this()
    {
        // A null sequence leaves only the Ok seed, the same result as the parameterless
        // constructor.
        if (null == errors)
        {
            return;
        }

        foreach (var error in errors)
        {
            Add(error);
        }
    }

    /// <summary>
    /// Entries compare by record value, so an Ok that carries Data does not count as Ok.
    /// </summary>
    public bool IsOk => _errors.All(e =>
        LogicError.Ok == e);

    public bool HasErrors => _errors.Any(e =>
        LogicError.Ok != e);

    public LogicError TopError
    {
        get
        {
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

        foreach (var error in errors)
        {
            _errors.Add(error);
        }
    }

    public void Add(LogicError error, IdContainer id)
    {
        // Puts the id on a new copy of error as its Data and leaves the passed instance unchanged.
        Add(new LogicError(error, id));
    }


    public static LogicErrorContainer Ok => new LogicErrorContainer(LogicError.Ok);

    /// <summary>
    /// Changes the left container in place and returns that same instance.
    /// </summary>
    public static LogicErrorContainer operator +(
        LogicErrorContainer container,
        LogicError error)
    {
        container.Add(error);
        return container;
    }
}

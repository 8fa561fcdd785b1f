using System;
using System.Collections.Generic;
using System.Linq;
using Cyvatra.Libraries.CSharp.Api.Abstractions.Models;
using Cyvatra.Libraries.CSharp.Api.Abstractions.Models.LogicErrors;
using Cyvatra.Libraries.CSharp.Api.Abstractions.Models.LogicErrors.Old;

namespace Cyvatra.Libraries.CSharp.Api.Implementations.Accessors.Old
{
    /// <summary>
    /// Маркер результата операции c потенциальными ошибками
    /// </summary>
    /// <typeparam name="TResultData">Тип данных (типизированного) результата</typeparam>
    [Obsolete("This class is obsolete. Use `ResultAccessor` instead.")]
    public sealed class ResultWithErrors<TResultData>
    {
        /// <summary>
        /// The container passed in is kept by reference, so Add also changes it for anyone else
        /// holding it.
        /// </summary>
        private readonly LogicErrorContainer _errors;

        #region Конструкторы

        /// <summary>
        /// Инициализирует пустой экземпляр класса с проброшенным результатом вызова операции
        /// </summary>
        public ResultWithErrors() : this(default, LogicErrorContainer.Ok)
        {
        }

        /// <summary>
        /// Инициализирует пустой экземпляр класса с проброшенным результатом вызова операции
        /// </summary>
        /// <param name="result">Результат операции для проброски</param>
        public ResultWithErrors(TResultData result) : this(result, LogicErrorContainer.Ok)
        {
        }

        /// <summary>
        /// Инициализирует экземпляр класса с проброшенным условным контейнером ошибок
        /// </summary>
        /// <param name="container">Условный контейнер ошибок для проброса</param>
        public ResultWithErrors(LogicErrorContainer container) : this(default, container)
        {
        }

        /// <summary>
        /// Инициализирует экземпляр класса с проброшенными ошибками
        /// </summary>
        /// <param name="errors">Ошибка для проброской</param>
        public ResultWithErrors(params LogicError[] errors) : this(default, new LogicErrorContainer(errors))
        {
        }

        /// <summary>
        /// Инициализирует экземпляр класса
        /// </summary>
        /// <param name="result">Результат операции для проброски</param>
        /// <param name="errors">Условный контейнер ошибок для проброса</param>
        public ResultWithErrors(TResultData result, LogicErrorContainer errors)
        {
            // Result and errors are stored as given; nothing here requires Result to be default
            // when errors exist.
            this._errors = errors;
            this.Result = result;
        }
        #endregion

        /// <summary>
        /// Результат выполнения операции (с данными)
        /// </summary>
        [Obsolete("This property is obsolete. Use `Data` instead.")]
        public TResultData Result { get; }

        /// <summary>
        /// Результат выполнения операции (с данными)
        /// </summary>
        public TResultData Data => Result;

        /// <summary>
        /// Был ли завершен вызов операции успешно?
        /// </summary>
        public bool IsOk => _errors.IsOk;

        /// <summary>
        /// Были ли ошибки в ходе завершения вызова операции?
        /// </summary>
        public bool HasErrors => _errors.HasErrors;

        /// <summary>
        /// Последняя ошибка в цепочке логического контекста.
        /// </summary>
        public LogicError TopError => _errors.TopError;

        /// <summary>
        /// Возвращает массив ошибок логического контекста операции
        /// </summary>
        public LogicError[] Errors => _errors.Errors;

        #region Добавление ошибок

        /// <summary>
        /// Добавляет новые ошибки в результат операции
        /// </summary>
        /// <param name="errors">Ошибки для проброски</param>
        public void Add(params LogicError[] errors) => Add(errors.AsEnumerable());

        /// <summary>
        /// Добавляет новые ошибки в результат операции
        /// </summary>
        /// <param name="errors">Ошибки для проброски</param>
        public void Add(IEnumerable<LogicError> errors)
        {
            // Each error goes to the container's own Add, so its rules on null or duplicate
            // entries apply.
            foreach (var error in errors)
                _errors.Add(error);
        }

        /// <summary>
        /// Добавляет новые ошибки в результат операции
        /// </summary>
        /// <param name="error">Ошибка для проброски</param>
        /// <param name="id">ID записи, для которой была вызвана ошибка</param>
        public void Add(LogicError error, IdContainer id) => Add(new LogicError(error, id));

        #endregion

        #region К "негативному" результату

        /// <summary>
        /// Создает из ошибок новый результат вызова операции 
        /// </summary>
        /// <param name="errors">Ошибки операции</param>
        public ResultWithErrors<TResultData> FromErrors(params LogicError[] errors) => 
            FromErrors(errors.AsEnumerable());
        
        /// <summary>
        /// Создает из ошибок новый результат вызова операции 
        /// </summary>
        /// <param name="errors">Ошибки операции</param>
        public ResultWithErrors<TResultData> FromErrors(IEnumerable<LogicError> errors) => 
            FromErrors(new LogicErrorContainer(errors));
        
        /// <summary>
        /// Создает из контейнера ошибок новый результат вызова операции 
        /// </summary>
        /// <param name="container">Контейнер ошибок операции</param>
        public ResultWithErrors<TResultData> FromErrors(LogicErrorContainer container) => 
            new ResultWithErrors<TResultData>(container);

        #endregion

        #region Из

        /// <summary>
        /// Создает новый контейнер результата вызова операции с заданным результатом
        /// </summary>
        /// <param name="result">Результат вызова операции</param>
        public ResultWithErrors<TResultData> FromResult(TResultData result) => 
            new ResultWithErrors<TResultData>(result);
        #endregion
    }

    /// <summary>
    /// Класс для построения результата операции с потенциальными ошибками
    /// </summary>
    [Obsolete("This class is obsolete. Use `ResultAccessor` instead.")]
    public static class ResultWithErrors
    {
        /// <summary>
        /// Создает новый результат операции
        /// </summary>
        /// <typeparam name="TResultData">Тип результата операции</typeparam>
        public static ResultWithErrors<TResultData> Build<TResultData>() => 
            new ResultWithErrors<TResultData>();

        #region From

        /// <summary>
        /// Создает новый результат вызова операции с контейнером успешного результата
        /// </summary>
        /// <typeparam name="TResultData">Тип результата операции</typeparam>
        /// <param name="result">Результат вызова операции</param>
        public static ResultWithErrors<TResultData> From<TResultData>(TResultData result) => 
            FromResult<TResultData>(result);

        /// <summary>
        /// Создает новый результат вызова операции с контейнером с ошибкой
        /// </summary>
        /// <typeparam name="TResultData">Тип результата операции</typeparam>
        /// <param name="errors">Ошибки операции</param>
        public static ResultWithErrors<TResultData> From<TResultData>(params LogicError[] errors) => 
            FromErrors<TResultData>(errors.AsEnumerable());

        /// <summary>
        /// Создает новый результат вызова операции с контейнером с ошибкой
        /// </summary>
        /// <typeparam name="TResultData">Тип результата операции</typeparam>
        /// <param name="errors">Ошибки операции</param>
        public static ResultWithErrors<TResultData> From<TResultData>(IEnumerable<LogicError> errors) => 
            FromErrors<TResultData>(errors);
        #endregion

        #region FromResult

        /// <summary>
        /// Создает новый результат вызова операции с контейнером успешного результата
        /// </summary>
        /// <typeparam name="TResultData">Тип результата операции</typeparam>
        /// <param name="result">Результат вызова операции</param>
        public static ResultWithErrors<TResultData> FromResult<TResultData>(TResultData result) => 
            new ResultWithErrors<TResultData>(result, LogicErrorContainer.Ok);
        #endregion

        #region FromErrors

        /// <summary>
        /// Создает новый результат вызова операции с контейнером с ошибкой
        /// </summary>
        /// <typeparam name="TResultData">Тип результата операции</typeparam>
        /// <param name="errors">Ошибки операции</param>
        public static ResultWithErrors<TResultData> FromErrors<TResultData>(params LogicError[] errors) => 
            FromErrors<TResultData>(errors.AsEnumerable());

        /// <summary>
        /// Создает новый результат вызова операции с контейнером с ошибкой
        /// </summary>
        /// <typeparam name="TResultData">Тип результата операции</typeparam>
        /// <param name="errors">Ошибки операции</param>
        public static ResultWithErrors<TResultData> FromErrors<TResultData>(IEnumerable<LogicError> errors) => 
            new ResultWithErrors<TResultData>(default, new LogicErrorContainer(errors));
        #endregion
    }
}

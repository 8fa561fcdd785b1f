using System.Collections.Generic;
using System.Linq;
using Cyvatra.Libraries.CSharp.Api.Abstractions.Models;
using Cyvatra.Libraries.CSharp.Api.Abstractions.Models.LogicErrors;
using LogicErrorContainer = Cyvatra.Libraries.CSharp.Api.Abstractions.Models.LogicErrors.Old.LogicErrorContainer;

namespace Cyvatra.Libraries.CSharp.Api.Implementations.Accessors
{
    /// <summary>
    /// Маркер результата операции c потенциальными ошибками
    /// </summary>
    /// <typeparam name="TResultData">Тип данных (типизированного) результата</typeparam>
    public sealed class ResultAccessor<TResultData>
    {
        /// <summary>
        /// Shared with the set passed in: Add mutates that same instance, so a set reused across
        /// accessors collects errors from all of them.
        /// </summary>
        private readonly LogicErrorsSet _errors;

        /// <summary>
        /// Результат выполнения операции (с данными)
        /// </summary>
        public TResultData Data { get; }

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

        #region Конструкторы

        /// <summary>
        /// Инициализирует пустой экземпляр класса с проброшенным результатом вызова операции
        /// </summary>
        public ResultAccessor() : this(default, LogicErrorsSet.Ok)
        {
        }

        /// <summary>
        /// Инициализирует пустой экземпляр класса с проброшенным результатом вызова операции
        /// </summary>
        /// <param name="data">Результат операции для проброски</param>
        public ResultAccessor(TResultData data) : this(data, LogicErrorsSet.Ok)
        {
        }

        /// <summary>
        /// Инициализирует экземпляр класса с проброшенным условным контейнером ошибок
        /// </summary>
        /// <param name="container">Условный контейнер ошибок для проброса</param>
        public ResultAccessor(LogicErrorContainer container) : this(default, container.Errors)
        {
        }

        /// <summary>
        /// Инициализирует экземпляр класса с проброшенным условным контейнером ошибок
        /// </summary>
        /// <param name="container">Условный контейнер ошибок для проброса</param>
        public ResultAccessor(LogicErrorsSet container) : this(default, container)
        {
        }

        /// <summary>
        /// Инициализирует экземпляр класса с проброшенными ошибками
        /// </summary>
        /// <param name="errors">Ошибка для проброской</param>
        public ResultAccessor(params LogicError[] errors) : this(default, new LogicErrorsSet(errors))
        {
        }

        /// <summary>
        /// Инициализирует экземпляр класса с проброшенными ошибками
        /// </summary>
        /// <param name="errors">Ошибка для проброской</param>
        public ResultAccessor(IEnumerable<LogicError> errors) : this(default, new LogicErrorsSet(errors))
        {
        }

        /// <summary>
        /// Инициализирует экземпляр класса
        /// </summary>
        /// <param name="data">Результат операции для проброски</param>
        /// <param name="errors">Условный контейнер ошибок для проброса</param>
        public ResultAccessor(TResultData data, LogicErrorsSet errors)
        {
            // Data and errors are independent; an accessor may hold both data and errors, and IsOk
            // reflects only the errors.
            this._errors = errors;
            this.Data = data;
        }
        #endregion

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
            // Errors are forwarded one by one to the set, which decides how nulls or duplicates
            // are handled.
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


    }
}

using System;
using System.Net;
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Cyvatra.Libraries.CSharp.Api.Abstractions.Models.LogicErrors;
using Cyvatra.Libraries.CSharp.Api.Abstractions.Models.Responses;
using Cyvatra.Libraries.CSharp.Api.Abstractions.Models.Results;
using LogicError = Cyvatra.Libraries.CSharp.Api.Abstractions.Models.LogicErrors.LogicError;
using LogicErrorContainer = Cyvatra.Libraries.CSharp.Api.Abstractions.Models.LogicErrors.Old.LogicErrorContainer;

namespace Cyvatra.Libraries.CSharp.Api.Implementations.Responses.Factory
{
    /// <summary>
    /// Фабрика объектов, переносящих ответы в нужном
    /// протоколе
    /// </summary>
    public class ResponsesFactory
    {
        /// <summary>
        /// Класс, содержащий методы для генерации ответов в API 
        /// при помощи выброса исключений
        /// </summary>
        public ResponsesAsExceptionsFactory Exceptions { get; }

        /// <summary>
        /// Инициализирует новый экземпляр фабрики
        /// для построения расширенных HTTP-ответов сервиса
        /// </summary>
        /// <param name="context">Контекст запроса</param>
        public ResponsesFactory(HttpContext context = null) =>
            Exceptions = new ResponsesAsExceptionsFactory(context);
        
        #region Успешные ответы (2ХХ)
        
        /// <summary>
        /// Генерирует ответ 200 OK
        /// </summary>
        /// <param name="data">Данные ответа</param>
        public ActionResult Ok(object data = null) => 
            CustomSuccessResponse(HttpStatusCode.OK, data);

        /// <summary>
        /// Генерирует ответ 201 Created
        /// </summary>
        /// <param name="data">Данные ответа</param>
        public ActionResult Created(object data) => 
            CustomSuccessResponse(HttpStatusCode.Created, data);

        /// <summary>
        /// Генерирует ответ 202 Accepted
        /// </summary>
        /// <param name="data">Данные ответа</param>
        public ActionResult Accepted(object data = null) =>
            CustomSuccessResponse(HttpStatusCode.Accepted, data);

        /// <summary>
        /// Генерирует ответ 204 No Content
        /// </summary>
        public ActionResult NoContent() =>
            CustomSuccessResponse(HttpStatusCode.NoContent, null);

        /// <summary>
        /// Генерирует кастомный ответ со статус-кодом
        /// </summary>
        /// <param name="statusCode">Статус-код</param>
        /// <param name="data">Данные ответа</param>
        public ActionResult CustomSuccessResponse(HttpStatusCode statusCode, object data = null) =>
            new SuccessResult(statusCode, data);

        #endregion

        #region Ошибочные ответы (4ХХ)

        /// <summary>
        /// Генерирует ответ 400 Bad Request
        /// </summary>
        /// <param name="message">Сообщение ответа</param>
        /// <param name="data">Данные ответа</param>
        public ActionResult BadRequest(string message = null, object data = null)
        {
            // The exception is built only to carry the formatted response; it is never thrown
            // here, and its Response becomes the result body.
            var exception = Exceptions.BadRequest(message, data);
            return CustomHttpError(exception);
        }
        
        /// <summary>
        /// Генерирует ответ 401 Unauthorized
        /// </summary>
        /// <param name="message">Сообщение ответа</param>
        /// <param name="data">Данные ответа</param>
        public ActionResult Unauthorized(string message = null, object data = null)
        {
            var exception = Exceptions.Unauthorized(message, data);
            return CustomHttpError(exception);
        }
        
        /// <summary>
        /// Генерирует ответ 403 Forbidden
        /// </summary>
        /// <param name="message">Сообщение ответа</param>
        /// <param name="data">Данные ответа</param>
        public ActionResult Forbidden(string message = null, object data = null)
        {
            var exception = Exceptions.Forbidden(message, data);
            return CustomHttpError(exception);
        }

        /// <summary>
        /// Генерирует ответ 404 Not Found
        /// </summary>
        /// <param name="message">Сообщение ответа</param>
        /// <param name="data">Данные ответа</param>
        public ActionResult NotFound(string message = null, object data = null)
        {
            var exception = Exceptions.NotFound(message, data);
            return CustomHttpError(exception);
        }

        /// <summary>
        /// Генерирует кастомный ошибочный HTTP-ответ
        /// </summary>
        /// <param name="statusCode">Статус-код</param>
        /// <param name="statusCodeAsString">Статус-код (строковое представление)</param>
        /// <param name="message">Сообщение ответа</param>
        /// <param name="data">Данные ответа</param>
        public ActionResult CustomHttpError(HttpStatusCode statusCode, string statusCodeAsString = null, string message = null, object data = null)
        {
            // Passing a null statusCodeAsString is fine: HttpErrorResult falls back to the enum
            // name when the string is blank.
            var exception = Exceptions.CustomErrorResponse(statusCode, statusCodeAsString, message, data);
            return CustomHttpError(exception);
        }

        /// <summary>
        /// Unwraps the exception's response so the same body is produced whether the caller throws
        /// or returns the error.
        /// </summary>
        private ActionResult CustomHttpError(HttpErrorResponseException exception)
            => new HttpErrorResult(exception.Response);
        
        #endregion

        #region Ответы с логическими ошибками (ошибки в протоколах, ошибки бизнес-логики и др.)

        /// <summary>
        /// Генерирует ответ с кодом 422 Unprocessable Entity, содержащий ошибку в логике API
        /// </summary>
        /// <param name="code">Числовой код ошибки</param>
        /// <param name="codeAsString">Строковый код ошибки</param>
        /// <param name="message">Сообщение ошибки</param>
        /// <param name="data">Данные ошибки</param>
        public ActionResult LogicError(int code = -1, string codeAsString = null, string message = null, object data = null) =>
            new LogicErrorResult(code, codeAsString, message, data);

        /// <summary>
        /// Генерирует ответ с кодом 422 Unprocessable Entity, содержащий ошибку в логике API
        /// </summary>
        /// <param name="error">Ошибка API</param>
        /// <param name="data">Данные ошибки</param>
        public ActionResult LogicError(LogicError error, object data) =>
            new LogicErrorResult(new LogicError(error, data));

        /// <summary>
        /// Генерирует ответ с кодом 422 Unprocessable Entity, содержащий логические ошибки API
        /// </summary>
        /// <param name="errors">Ошибки API</param>
        public ActionResult LogicError(params LogicError[] errors) => 
            LogicError(new LogicErrorsSet(errors));

        /// <summary>
        /// Генерирует ответ с кодом 422 Unprocessable Entity, содержащий логические ошибки API
        /// </summary>
        /// <param name="errors">Ошибки API</param>
        public ActionResult LogicError(IEnumerable<LogicError> errors) => 
            LogicError(new LogicErrorsSet(errors));

        /// <summary>
        /// Генерирует ответ с кодом 422 Unprocessable Entity, содержащий логические ошибки API
        /// </summary>
        /// <param name="container">Условный контейнер ошибок</param>
        [Obsolete("Method is obsolete. Use method with passing `LogicErrorsSet`.")]
        public ActionResult LogicError(LogicErrorContainer container) => LogicError(container.Errors);

        /// <summary>
        /// Генерирует ответ с кодом 422 Unprocessable Entity, содержащий логические ошибки API
        /// </summary>
        /// <param name="container">Условный контейнер ошибок</param>
        /// <note type="caution">При передаче "пустого" (без ошибок) контейнера ошибок будет создан ответ с кодом 204</note>
        public ActionResult LogicError(LogicErrorsSet container)
        {
            // An empty set yields 204 No Content rather than 422, so callers must not assume this
            // overload always reports an error.
            if (container.HasErrors)
                return new LogicErrorResult(container.Errors);

            // Хак, ибо без ошибки быть не должно.
            return NoContent();
        }
        #endregion
        
        /// <summary>
        /// Генерирует ответ 500 Internal Server Error
        /// </summary>
        /// <param name="message">Сообщение ответа</param>
        /// <param name="data">Данные ответа</param>
        public ActionResult InternalServerError(string message = null, object data = null)
        {
            var exception = Exceptions.InternalServerError(message, data);
            return CustomHttpError(exception);
        }
    }
}

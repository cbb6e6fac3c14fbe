using System;

namespace Allabex.Core.Exceptions
{
    public enum AuthorizationExceptionType
    {
        /// <summary>Ошибка подключения, не связанная с именем и паролем пользователя.</summary>
        CommonWarning,
        /// <summary>Неверное имя пользователя или пароль.</summary>
        LoginFailed
    }

    /// <summary>
    /// Ошибка входа пользователя в комплекс.
    /// </summary>
    public class AuthorizationException : Exception
    {
        public AuthorizationException(string message, AuthorizationExceptionType exceptionType, Exception innerException)
            : base(message, innerException)
        {
            ExceptionType = exceptionType;
        }

        public AuthorizationExceptionType ExceptionType { get; private set; }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// Finds an exception of a given type in what a service call threw: the exception itself, its inner
    /// exceptions, the inner exceptions of an <see cref="AggregateException"/>, and the exception a WCF fault
    /// reports (<see cref="FaultException{ExceptionDetail}"/>, as the service includes exception details in faults).
    /// </summary>
    public static class ExceptionUtility
    {
        /// <summary>
        /// Checks whether <paramref name="exception"/> is or wraps an exception of type <typeparamref name="T"/>.
        /// </summary>
        /// <typeparam name="T">The exception type (derived types match too).</typeparam>
        /// <param name="exception">The exception thrown.</param>
        /// <param name="errorMessage">The message of the matching exception, or an empty string.</param>
        /// <returns>true when found.</returns>
        public static bool CheckExceptionType<T>(Exception exception, out string errorMessage)
            where T : Exception
        {
            return CheckExceptionType(typeof(T), exception, out errorMessage);
        }

        /// <summary>
        /// Checks whether <paramref name="exception"/> is or wraps an exception of type <paramref name="type"/>.
        /// </summary>
        /// <param name="type">The exception type (derived types match too).</param>
        /// <param name="exception">The exception thrown.</param>
        /// <param name="errorMessage">The message of the matching exception, or an empty string.</param>
        /// <returns>true when found.</returns>
        internal static bool CheckExceptionType(Type type, Exception exception, out string errorMessage)
        {
            foreach (var current in Flatten(exception))
            {
                if (type.IsInstanceOfType(current))
                {
                    errorMessage = current.Message;
                    return true;
                }

                if (current is FaultException<ExceptionDetail> fault)
                {
                    for (var detail = fault.Detail; detail != null; detail = detail.InnerException)
                    {
                        if (IsOfType(detail.Type, type))
                        {
                            errorMessage = detail.Message;
                            return true;
                        }
                    }
                }
            }

            errorMessage = string.Empty;
            return false;
        }

        /// <summary>Enumerates an exception and every exception it wraps.</summary>
        private static IEnumerable<Exception> Flatten(Exception exception)
        {
            if (exception == null)
            {
                yield break;
            }

            yield return exception;

            var inner = exception is AggregateException aggregate
                ? aggregate.InnerExceptions
                : (IEnumerable<Exception>)new[] { exception.InnerException };

            foreach (var child in inner.Where(item => item != null).SelectMany(Flatten))
            {
                yield return child;
            }
        }

        /// <summary>Checks whether the type named in a fault detail is <paramref name="type"/> or derives from it.</summary>
        private static bool IsOfType(string typeName, Type type)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                return false;
            }

            if (typeName == type.FullName)
            {
                return true;
            }

            var resolved = AppDomain.CurrentDomain.GetAssemblies()
                .Select(assembly => assembly.GetType(typeName, false))
                .FirstOrDefault(item => item != null);

            return resolved != null && type.IsAssignableFrom(resolved);
        }
    }
}

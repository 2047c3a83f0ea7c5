using System;

namespace Zensalor.Core
{
    /// <summary>
    /// A basic Result class to wrap a data result. It calls encapsulate success/error state and data/error message.
    /// </summary>
    public class Result
    {
        public static Result Ok()
        {
            return new Result { Success = true };
        }

        public static Result Fail(string message)
        {
            return new Result { Success = false, Error = message };
        }

        public static Result Fail(Exception ex)
        {
            // Success is left at its default of false, so this is a failure carrying the exception
            // message.
            return new Result { Error = ex.Message };
        }

        public string Error { get; init; }

        public bool Success { get; init; }
    }

    /// <summary>
    /// A generic result class.
    /// </summary>
    /// <typeparam name="T">The result data type</typeparam>
    public class Result<T>
    {
        public static Result<T> Ok(T data)
        {
            // A null payload is never reported as success. It becomes a failure with a fixed
            // message.
            if( data == null )
                return Fail( "Returned null." );

            return new Result<T>( data );
        }

        public static Result<T> Fail(string message)
        {
            return new Result<T>( message );
        }

        public static Result<T> Fail(Exception ex)
        {
            return new Result<T>( ex.Message );
        }

        private Result(T data)
        {
            Data = data;
        }

        private Result(string error)
        {
            Error = error;
        }

        public T Data { get; init; }

        public string Error { get; init; }

        /// <summary>
        /// Derived, not stored: it needs non-null Data and an empty Error. For a value type T, Data
        /// is never null, so only Error decides.
        /// </summary>
        public bool Success => Data != null && string.IsNullOrEmpty( Error );
    }
}

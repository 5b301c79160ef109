/*
 * Exception form of ApiError: it carries the error code and sub-code, and its message plays the
 * part of the description. ToApiResult turns it back into an ApiError. The static throw helpers
 * are marked DoesNotReturn, so the compiler's flow analysis treats calls to them as ending the
 * method.
 */
using System.Diagnostics.CodeAnalysis;

namespace Norvilio;

public class ApiException : Exception
{
    public ApiException(int errorCode, int subCode, string? message = null,
        Exception? innerException = null) : base(message, innerException)
    {
        ErrorCode = errorCode;
        SubCode = subCode;
    }

    public ApiException(int errorCode, string? message = null, Exception? innerException = null)
        : this(errorCode, 0, message, innerException)
    {
    }

    public int ErrorCode { get; }
    public int SubCode { get; }

    /// <summary>
    /// Message is never null here, because Exception supplies a default text when none was given.
    /// </summary>
    public ApiError ToApiResult()
        => new(ErrorCode, SubCode, Message);

    [DoesNotReturn]
    public static void ThrowSomethingWentWrong()
        => throw new ApiException((int)ApiErrorCode.SomethingWentWrong, "Something went wrong");

    [DoesNotReturn]
    public static void ThrowSomethingWentWrong(string error, Exception? innerException = null)
        => throw new ApiException((int)ApiErrorCode.SomethingWentWrong, error, innerException);

    /// <summary>
    /// The parameter name becomes the exception message and, through ToApiResult, the error
    /// description.
    /// </summary>
    [DoesNotReturn]
    public static void ThrowInvalidParameters(string parameterName)
        => throw new ApiException((int)ApiErrorCode.BadRequest, (int)ApiErrorSubCode.InvalidParameters, parameterName);

    [DoesNotReturn]
    public static void ThrowInvalidRequest()
        => throw new ApiException((int)ApiErrorCode.InvalidRequest, "Invalid Request");
}

/*
 * Turns an ApiError into a thrown ApiException with the same codes; a null error becomes the
 * generic "Something went wrong" exception.
 */
using System.Diagnostics.CodeAnalysis;

namespace Norvilio;

public static class ApiErrorExtensions
{
    [DoesNotReturn]
    public static void Throw(this ApiError error)
    {
        if (error is null)
        {
            ApiException.ThrowSomethingWentWrong();
            return;
        }
        
        throw new ApiException(error.ErrorCode, error.SubCode, error.ErrorDescription);
    }
}

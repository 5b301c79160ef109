/*
 * Models an API error as a JSON object with error_code, sub_code and error_description. A code of
 * 0 or a null description is left out when serializing. A few shared static instances give the
 * common errors ready-made values.
 */
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Norvilio;

public class ApiError : IApiError
{
    public ApiError()
    {
    }

    /// <summary>
    /// Passes SubCode 0, which the JSON writer then omits.
    /// </summary>
    public ApiError(int errorCode, string? errorDescription = null)
        : this(errorCode, 0, errorDescription)
    {
    }

    public ApiError(int errorCode, int subCode, string? errorDescription = null)
    {
        ErrorCode = errorCode;
        SubCode = subCode;
        ErrorDescription = errorDescription;
    }

    /// <summary>
    /// WhenWritingDefault means a zero code is not written at all.
    /// </summary>
    [JsonPropertyName("error_code")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public int ErrorCode { get; set; }

    [JsonPropertyName("sub_code")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public int SubCode { get; set; }

    [JsonPropertyName("error_description")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? ErrorDescription { get; set; }

    /// <summary>
    /// Shared instances: the first two reuse the BadRequest code and differ only in sub-code.
    /// </summary>
    public static readonly ApiError OperationCanceled = new((int)ApiErrorCode.BadRequest, (int)ApiErrorSubCode.OperationCanceled);
    public static readonly ApiError Timeout = new((int)ApiErrorCode.BadRequest, (int)ApiErrorSubCode.Timeout);
    public static readonly ApiError SomethingWentWrong = new((int)ApiErrorCode.SomethingWentWrong, "Something went wrong");
    public static readonly ApiError InvalidRequest = new((int)ApiErrorCode.InvalidRequest, "Invalid Request");
}

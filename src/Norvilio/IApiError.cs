/*
 * Defines an API error as a numeric code plus an optional description, along with enums of error
 * codes and sub-codes.
 */
namespace Norvilio;

public interface IApiError
{
	int ErrorCode { get; set; }

	string? ErrorDescription { get; set; }
}


public enum ApiErrorCode
{
	InvalidRequest = 1,

	AuthError = 100,

	RechargeError = 101,

	OmniError = 120,

	BadRequest = 400,

	Unauthorized = 401,

	TooManyRequest = 429,

	SomethingWentWrong = 500,

	NotSupported = 501
}


public enum ApiErrorSubCode
{
	InvalidParameters = 1,
	OperationCanceled = 2,
	Timeout = 3
}

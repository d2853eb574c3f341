/*
 * Numeric result codes with OK as 0 and error or status codes 1 to 16; the explicit values keep
 * each number fixed regardless of member order.
 */
using ZENLAVO.Utils;

namespace ZENLAVO.Utils
{
	public enum CUMULUS_RETURN_CODE
	{
		OK = 0,
		ERROR_DEFAULT = 1,
		ERROR_EXCEPTION = 2,
		ERROR_NO_USER = 3,
		ERROR_NO_DEVICE = 4,
		ERROR_NETWORK_ACCESS = 5,
		ERROR_VALIDATION_FAILED = 6,
		ERROR_INVALID_PARAMETERS = 7,
		ERROR_INTERNAL = 8,
		ERROR_NOT_AUTHORIZED = 9,
		ERROR_MAX_OTP_REACHED = 10,
		ERROR_INVALID_OTP = 11,
		ERROR_UPDATE_FAILED = 12,
		ERROR_DEVICE = 13,
		ERROR_SEAT_COUNT = 14,
		STATUS_AUTH_FAILED = 15,
		STATUS_DEV_AUTH_ERR = 16
	}
}

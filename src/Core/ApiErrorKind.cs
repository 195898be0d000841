/*
 * Declares four error categories, ranging from a malformed URL to a server-side failure.
 */
namespace DorveVio.Core;

public enum ApiErrorKind
{
    InvalidUrl,
    NoData,
    Unauthorized,
    Server,
}

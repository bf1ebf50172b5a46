/*
 * Exception carrying an optional numeric error code and a NeedsUserAction flag; if the flag is not
 * given, FlexHelpers.NeedsUserAction derives it from the code.
 */
using CYRINO.Contracts.Helpers;

namespace CYRINO.Contracts.Exceptions;

public class FlexServiceException(
  string message,
  int? errorCode = null,
  Exception? inner = null,
  bool? needsUserAction = null
) : Exception(message, inner) {
  public int? ErrorCode { get; } = errorCode;
  public bool NeedsUserAction { get; } = needsUserAction ?? FlexHelpers.NeedsUserAction(errorCode);
}

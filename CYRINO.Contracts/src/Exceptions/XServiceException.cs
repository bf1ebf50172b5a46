/*
 * Exception carrying an error kind and an optional retry time, the same two values
 * XHelpers.ClassifyFailure takes to pick an account state and retry delay.
 */
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Exceptions;

public class XServiceException(
  XErrorKind kind,
  string message,
  DateTimeOffset? retryAt = null,
  Exception? inner = null
) : Exception(message, inner) {
  public XErrorKind Kind { get; } = kind;
  public DateTimeOffset? RetryAt { get; } = retryAt;
}

/*
 * Exception for failed broker requests that carries an error kind and an optional error code
 * besides the message and inner exception.
 */
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Exceptions;

public class BrokerRequestException(
  BrokerErrorKind kind,
  string message,
  string? errorCode = null,
  Exception? inner = null
) : Exception(message, inner) {
  public BrokerErrorKind Kind { get; } = kind;
  public string? ErrorCode { get; } = errorCode;
}

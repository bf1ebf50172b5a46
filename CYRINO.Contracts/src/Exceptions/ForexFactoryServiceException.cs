/*
 * Exception with a message, an optional inner exception and an IsBlocked flag that defaults to
 * false.
 */
namespace CYRINO.Contracts.Exceptions;

public class ForexFactoryServiceException(
  string message,
  bool isBlocked = false,
  Exception? inner = null
) : Exception(message, inner) {
  public bool IsBlocked { get; } = isBlocked;
}

/*
 * Bare exception type holding a message and an optional inner exception, and nothing more.
 */
namespace CYRINO.Contracts.Exceptions;

public class YahooServiceException(
  string message,
  Exception? inner = null
) : Exception(message, inner) { }

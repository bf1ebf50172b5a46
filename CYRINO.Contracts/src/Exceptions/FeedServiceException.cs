/*
 * Exception that adds nothing to a message and optional inner exception; callers tell it apart by
 * its type alone.
 */
namespace CYRINO.Contracts.Exceptions;

public class FeedServiceException(
  string message,
  Exception? inner = null
) : Exception(message, inner) { }

/*
 * Plain exception with only a message and an optional inner exception; it differs from other
 * exceptions only by its type.
 */
namespace CYRINO.Contracts.Exceptions;

public class CnnServiceException(
  string message,
  Exception? inner = null
) : Exception(message, inner) { }

/*
 * Message-only exception type with an optional inner exception and no extra properties.
 */
namespace CYRINO.Contracts.Exceptions;

public class NasdaqServiceException(
  string message,
  Exception? inner = null
) : Exception(message, inner) { }

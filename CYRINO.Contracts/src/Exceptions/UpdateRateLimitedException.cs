/*
 * Exception for a rate-limited update that carries the time at which a retry is allowed.
 */
namespace CYRINO.Contracts.Exceptions;

public class UpdateRateLimitedException(string message, DateTimeOffset retryAt) : Exception(message) {
  public DateTimeOffset RetryAt { get; } = retryAt;
}

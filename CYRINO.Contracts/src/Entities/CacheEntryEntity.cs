/*
 * Generic cache record that pairs a key and a possibly null value with the time it was fetched.
 */
namespace CYRINO.Contracts.Entities;

public class CacheEntryEntity<T> {
  public string Key { get; set; } = string.Empty;
  public DateTimeOffset FetchedAt { get; set; }
  public T? Value { get; set; }
}

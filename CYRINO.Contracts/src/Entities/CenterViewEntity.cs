/*
 * Named layout view with an optional root node; each new instance gets a fresh GUID id of 32 hex
 * digits.
 */
namespace CYRINO.Contracts.Entities;

public class CenterViewEntity {
  public string Id { get; set; } = Guid.NewGuid().ToString("N");
  public string Name { get; set; } = string.Empty;
  public CenterNodeEntity? Root { get; set; }
}

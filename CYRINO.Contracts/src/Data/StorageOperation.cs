/*
 * The JSON converter writes these values as their names, such as "Create", rather than as numbers.
 */
using System.Text.Json.Serialization;

namespace CYRINO.Contracts.Data;

[JsonConverter(typeof(JsonStringEnumConverter<StorageOperation>))]
public enum StorageOperation
{
	Nop = 0,
	Create = 1,
	Read = 2,
	Update = 3,
	Delete = 4
}

/*
 * Maps a row of the Data.DataBucket table: a stored payload and instruction, the requested storage
 * operation, the producing agent's id and its creation time.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace CYRINO.Contracts.Data;

[Table("DataBucket", Schema = "Data")]
public class DataBucket
{
	public Guid Id { get; set; }
	public StorageOperation StorageOperation { get; set; }
	public Guid ProducerAgentId { get; set; }
	public string? Data { get; set; }
	public string? Instruction { get; set; }
	public DateTimeOffset DateCreated { get; set; }
	public string? Note { get; set; }
}

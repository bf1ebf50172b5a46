/*
 * Loads and saves one NotesEntity as indented JSON at a single path, with a lock around each
 * access. A missing file, a null document or bad JSON all load as an empty NotesEntity. Bad JSON
 * is first copied to a .corrupt file beside the original. Save writes a .tmp file and then moves
 * it over the target.
 */
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IRepositories;
using Microsoft.Extensions.Logging;
using System.Text.Json;

namespace CYRINO.Repository.Repositories
{
	public class NotesRepository : INotesRepository
	{
		public NotesRepository(ILogger<NotesRepository> logger) : this(Path.Combine(AppPathHelpers.GetAppDataDirectory(), "notes.json"), logger)
		{
		}

		public NotesRepository(string path, ILogger<NotesRepository> logger = null)
		{
			_path = path;
			_logger = logger;
		}

		/// <summary>
		/// Only JsonException is handled here, so IO or access errors while reading reach the
		/// caller. Each failed load overwrites the previous .corrupt copy.
		/// </summary>
		public NotesEntity Get()
		{
			using var _ = _lock.EnterScope();
			if (File.Exists(_path) == false) return new NotesEntity();
			try
			{
				return JsonSerializer.Deserialize<NotesEntity>(File.ReadAllText(_path), JsonOptions) ?? new NotesEntity();
			}
			catch (JsonException ex)
			{
				_logger?.LogCaught(ex, LogLevel.Warning);
				//A failed load opens as an empty page, so the file is copied aside before anything is ever saved over it, where it stays as .corrupt.
				try
				{
					File.Copy(_path, _path + ".corrupt", true);
				}
				catch (Exception copy) when (copy is IOException || copy is UnauthorizedAccessException)
				{
					_logger?.LogCaught(copy, LogLevel.Warning);
				}
				return new NotesEntity();
			}
		}

		/// <summary>
		/// The target is replaced only after the whole JSON has been written to the temp file.
		/// </summary>
		public void Save(NotesEntity notes)
		{
			using var _ = _lock.EnterScope();
			Directory.CreateDirectory(Path.GetDirectoryName(_path));
			var temporaryPath = _path + ".tmp";
			File.WriteAllText(temporaryPath, JsonSerializer.Serialize(notes, JsonOptions));
			File.Move(temporaryPath, _path, true);
		}

		private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { WriteIndented = true };
		private readonly string _path;
		private readonly ILogger<NotesRepository> _logger;
		private readonly Lock _lock = new Lock();
	}
}

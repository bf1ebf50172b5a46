/*
 * Archives news as one JSON Lines file per day, named yyyy-MM-dd.jsonl. Headlines sit in the root
 * directory and full articles in an articles subdirectory. Appends serialize the items first;
 * then, under the lock, they open the day's file, restore a missing trailing newline and write at
 * the end. Reads parse line by line and skip blank or unparseable lines. A single lock serializes
 * every file access.
 */
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IRepositories;
using Microsoft.Extensions.Logging;

namespace CYRINO.Repository.Repositories
{
	public class NewsArchiveRepository : INewsArchiveRepository
	{
		public NewsArchiveRepository(ILogger<NewsArchiveRepository> logger) : this(Path.Combine(AppPathHelpers.GetAppDataDirectory(), "news"), logger)
		{
		}

		public NewsArchiveRepository(string directory, ILogger<NewsArchiveRepository> logger = null)
		{
			this.logger = logger;
			_directory = directory;
			_articlesDirectory = Path.Combine(directory, "articles");
		}

		/// <summary>
		/// Lists only root-level files, so a day with articles but no headline file is not
		/// returned. Names that are not exact yyyy-MM-dd dates are skipped, and the rest come back
		/// in ascending order.
		/// </summary>
		public IReadOnlyList<DateOnly> GetDays()
		{
			using (_lock.EnterScope())
			{
				if (Directory.Exists(_directory) == false) return Array.Empty<DateOnly>();
				return Directory.EnumerateFiles(_directory, "*" + Extension).Select(file => DateOnly.TryParseExact(Path.GetFileNameWithoutExtension(file), DayFormat, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateOnly day) ? (DateOnly?)day : null).OfType<DateOnly>().Order().ToList();
			}
		}

		public IReadOnlyList<NewsHeadlineEntity> GetHeadlines(DateOnly day)
		{
			return Read<NewsHeadlineEntity>(GetPath(_directory, day));
		}

		public void AppendHeadlines(DateOnly day, IReadOnlyList<NewsHeadlineEntity> headlines)
		{
			Append(_directory, day, headlines);
		}

		public IReadOnlyList<NewsArticleEntity> GetArticles(DateOnly day)
		{
			return Read<NewsArticleEntity>(GetPath(_articlesDirectory, day));
		}

		public void AppendArticle(DateOnly day, NewsArticleEntity article)
		{
			Append(_articlesDirectory, day, [article]);
		}

		public void DeleteDay(DateOnly day)
		{
			using (_lock.EnterScope())
			{
				File.Delete(GetPath(_directory, day));
				File.Delete(GetPath(_articlesDirectory, day));
			}
		}

		/// <summary>
		/// Sums lengths recursively, so article files and any other files under the root count too.
		/// A missing root gives 0.
		/// </summary>
		public long GetSizeBytes()
		{
			using (_lock.EnterScope())
			{
				if (Directory.Exists(_directory) == false) return 0;
				return Directory.EnumerateFiles(_directory, "*", SearchOption.AllDirectories).Sum(file => new FileInfo(file).Length);
			}
		}

		/// <summary>
		/// Deletes the whole tree, articles included.
		/// </summary>
		public void Clear()
		{
			using (_lock.EnterScope())
			{
				if (Directory.Exists(_directory)) Directory.Delete(_directory, true);
			}
		}

		/// <summary>
		/// A bad line is logged and skipped rather than failing the whole day, so a file with one
		/// truncated line still returns every other item. The lock is held for the entire read, so
		/// an append cannot interleave with it.
		/// </summary>
		private List<T> Read<T>(string path)
		{
			using var _ = _lock.EnterScope();
			if (File.Exists(path) == false) return new List<T>();
			List<T> items = new List<T>();
			foreach (string line in File.ReadLines(path))
			{
				if (string.IsNullOrWhiteSpace(line)) continue;
				try
				{
					T item = JsonSerializer.Deserialize<T>(line, JsonOptions);
					if (item != null) items.Add(item);
				}
				catch (JsonException ex)
				{
					logger?.LogCaught(ex, LogLevel.Warning);
				}
			}
			return items;
		}

		/// <summary>
		/// An empty list returns before touching the disk, so no empty file is created. Each item
		/// becomes one line ending in \n, and WhenWritingNull leaves null properties out of it.
		/// </summary>
		private void Append<T>(string directory, DateOnly day, IReadOnlyList<T> items)
		{
			if (items.Count == 0) return;
			StringBuilder builder = new StringBuilder();
			foreach (T item in items)
			{
				builder.Append(JsonSerializer.Serialize(item, JsonOptions)).Append('\n');
			}
			using var _ = _lock.EnterScope();
			Directory.CreateDirectory(directory);
			// FileShare.Read lets other readers open the file during the write but refuses a
			// second writer.
			using (FileStream file = new FileStream(GetPath(directory, day), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read))
			{
				//A file that lost its final newline to a crash, or was written by a tool that dropped it, gets one back here before anything is appended.
				if (file.Length > 0)
				{
					file.Seek(-1, SeekOrigin.End);
					if (file.ReadByte() != '\n') builder.Insert(0, '\n');
				}
				// Writing always starts after the existing content, whatever position the one-byte
				// check left.
				file.Seek(0, SeekOrigin.End);
				byte[] bytes = Encoding.UTF8.GetBytes(builder.ToString());
				file.Write(bytes);
			}
		}

		/// <summary>
		/// Formatted with the invariant culture so that GetDays can parse the name back with the
		/// same format.
		/// </summary>
		private static string GetPath(string directory, DateOnly day)
		{
			return Path.Combine(directory, day.ToString(DayFormat, System.Globalization.CultureInfo.InvariantCulture) + Extension);
		}

		private const string DayFormat = "yyyy-MM-dd";
		private const string Extension = ".jsonl";
		private readonly string _directory;
		private readonly string _articlesDirectory;
		private readonly ILogger<NewsArchiveRepository> logger;
		private readonly Lock _lock = new Lock();
		private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };
	}
}

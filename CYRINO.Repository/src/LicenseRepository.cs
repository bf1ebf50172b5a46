/*
 * Stores a single license record as indented JSON at one path, with the license key held in
 * KeyData. On Windows the key is encrypted with DPAPI for the current user plus a fixed entropy
 * and stored as base64. Elsewhere it is written as plain text, and KeyProtection records which
 * form was used. Get reverses this through Unprotect. Save writes a .tmp file and moves it over
 * the target, and every file access takes the same lock.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IRepositories;
using Microsoft.Extensions.Logging;

namespace CYRINO.Repository.Repositories
{
	public class LicenseRepository : ILicenseRepository
	{
		public LicenseRepository(string path, ILogger<LicenseRepository> logger = null)
		{
			this.path = path;
			this.logger = logger;
			_lock = new Lock();
		}

		public LicenseRepository(ILogger<LicenseRepository> logger) : this(Path.Combine(AppPathHelpers.GetAppDataDirectory(), "license.json"), logger)
		{
		}

		/// <summary>
		/// A null deserialization yields null. JSON, IO, access, decryption and base64 failures are
		/// logged as warnings and also yield null, so a damaged file reads the same as no license.
		/// </summary>
		public LicenseEntity Get()
		{
			using var _ = _lock.EnterScope();
			try
			{
				if (File.Exists(path) == false)
				{
					return null;
				}
				LicenseFileEntity file = JsonSerializer.Deserialize<LicenseFileEntity>(File.ReadAllText(path), JsonOptions);
				if (file == null)
				{
					return null;
				}
				return new LicenseEntity
				{
					Key = Unprotect(file),
					ActivationId = file.ActivationId,
					Label = file.Label,
					ActivatedAt = file.ActivatedAt,
					LastValidatedAt = file.LastValidatedAt,
					LastCheckedAt = file.LastCheckedAt,
					LastOutcome = file.LastOutcome,
					LastError = file.LastError,
					ExpiresAt = file.ExpiresAt,
					State = file.State,
					IsBeta = file.IsBeta,
					AccountUsername = file.AccountUsername,
					LicenseKeyId = file.LicenseKeyId
				};
			}
			catch (Exception ex) when (ex is JsonException || ex is IOException || ex is UnauthorizedAccessException || ex is CryptographicException || ex is FormatException)
			{
				logger?.LogCaught(ex, LogLevel.Warning);
				return null;
			}
		}

		/// <summary>
		/// The record is mapped and the key protected before the lock is taken, so only the file
		/// writes are serialized.
		/// </summary>
		public void Save(LicenseEntity license)
		{
			LicenseFileEntity file = new LicenseFileEntity
			{
				ActivationId = license.ActivationId,
				Label = license.Label,
				ActivatedAt = license.ActivatedAt,
				LastValidatedAt = license.LastValidatedAt,
				LastCheckedAt = license.LastCheckedAt,
				LastOutcome = license.LastOutcome,
				LastError = license.LastError,
				ExpiresAt = license.ExpiresAt,
				State = license.State,
				IsBeta = license.IsBeta,
				AccountUsername = license.AccountUsername,
				LicenseKeyId = license.LicenseKeyId
			};
			if (OperatingSystem.IsWindows())
			{
				file.KeyProtection = ProtectionDpapi;
				file.KeyData = Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(license.Key), Entropy, DataProtectionScope.CurrentUser));
			}
			else
			{
				file.KeyProtection = ProtectionNone;
				file.KeyData = license.Key;
			}
			using (_lock.EnterScope())
			{
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				string temp = path + ".tmp";
				// A leftover .tmp from an interrupted save is removed first, because CreateNew
				// fails when the file exists.
				File.Delete(temp);
				FileStreamOptions options = new FileStreamOptions { Mode = FileMode.CreateNew, Access = FileAccess.Write };
				//Off Windows the key is stored as plain text, so the file is created readable and writable by its owner only.
				if (OperatingSystem.IsWindows() == false) options.UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite;
				using (FileStream stream = new FileStream(temp, options))
				using (StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false)))
				{
					writer.Write(JsonSerializer.Serialize(file, JsonOptions));
				}
				// The target is replaced only after the new content has been fully written and the
				// stream closed.
				File.Move(temp, path, true);
			}
		}

		/// <summary>
		/// Removes the record together with any leftover temp file, under the same lock as Save.
		/// </summary>
		public void Delete()
		{
			using (_lock.EnterScope())
			{
				File.Delete(path);
				File.Delete(path + ".tmp");
			}
		}

		/// <summary>
		/// Any KeyProtection other than dpapi, including none or a missing value, returns KeyData
		/// unchanged. A dpapi key read off Windows throws, and Get turns that into null.
		/// </summary>
		private static string Unprotect(LicenseFileEntity file)
		{
			if (file.KeyProtection != ProtectionDpapi)
			{
				return file.KeyData;
			}
			if (OperatingSystem.IsWindows() == false)
			{
				throw new CryptographicException("The license key was encrypted on Windows.");
			}
			return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(file.KeyData), Entropy, DataProtectionScope.CurrentUser));
		}

		/// <summary>
		/// These values are written into each file, so changing them stops existing files from
		/// matching the branch in Unprotect.
		/// </summary>
		public const string ProtectionDpapi = "dpapi";
		public const string ProtectionNone = "none";
		private readonly string path;
		private readonly ILogger<LicenseRepository> logger;
		private readonly Lock _lock;
		private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { WriteIndented = true };
		/// <summary>
		/// Must be byte-identical between Save and Unprotect, because DPAPI unprotection with
		/// different entropy fails.
		/// </summary>
		private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("LimitlessTrading.License.v1");
	}
}

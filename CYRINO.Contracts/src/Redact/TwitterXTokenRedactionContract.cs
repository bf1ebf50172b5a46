/*
 * Matches auth_token, ct0 or x-csrf-token assignments using '=' or ':' with optional quotes. The
 * key and separator are kept in group 1, and the value must be at least 8 letters, digits or '%'
 * characters.
 */
using System.Text.RegularExpressions;
using CYRINO.Contracts.Redact.Contracts;

namespace CYRINO.Contracts.Redact;

public partial class TwitterXTokenRedactionContract<T> : IRedactionPhraseProfile<T>
	where T : class
{
	public static IRedactionPhraseProfile<T> GetCompiledRegex() => new TwitterXTokenRedactionContract<T>();

	[GeneratedRegex(
		"\\b((?:auth_token|ct0|x-csrf-token)[\"']?\\s*[=:]\\s*[\"']?)[A-Za-z0-9%]{8,}",
		RegexOptions.IgnoreCase)]
	public partial Regex CompiledRegex();
}

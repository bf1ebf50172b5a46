/*
 * Matches Unix-style absolute paths such as "/var/log/app.log". The path must start with a single
 * '/' that does not follow a word character, so "//" and a lone "/" are excluded.
 */
using System.Text.RegularExpressions;
using CYRINO.Contracts.Redact.Contracts;

namespace CYRINO.Contracts.Redact;

public partial class PollyRedactionContract<T> : IRedactionPhraseProfile<T>
	where T : class
{
	public static IRedactionPhraseProfile<T> GetCompiledRegex() => new PollyRedactionContract<T>();

	[GeneratedRegex(@"(?<!\w)\/(?!\/)[a-zA-Z0-9._/+-]*[a-zA-Z0-9_/+-][a-zA-Z0-9._/+-]*")]
	public partial Regex CompiledRegex();
}

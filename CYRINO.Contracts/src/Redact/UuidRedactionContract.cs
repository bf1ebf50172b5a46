/*
 * Matches UUIDs written as 8-4-4-4-12 hex digits in either case. The pattern has no boundary
 * checks, so it can also match inside a longer run of hex digits and hyphens.
 */
using System.Text.RegularExpressions;
using CYRINO.Contracts.Redact.Contracts;

namespace CYRINO.Contracts.Redact;

public partial class UuidRedactionContract<T> : IRedactionPhraseProfile<T>
	where T : class
{
	public static IRedactionPhraseProfile<T> GetCompiledRegex() => new UuidRedactionContract<T>();

	[GeneratedRegex("[0-9A-F]{8}-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{12}",
		RegexOptions.IgnoreCase)]
	public partial Regex CompiledRegex();
}

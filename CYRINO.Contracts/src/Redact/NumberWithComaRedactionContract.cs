/*
 * Matches signed numbers with optional comma groups and decimals, as in "-1,234.56". A number
 * preceded by "order ", '#', '[', a letter, a digit, '.' or ',' is skipped, so "#42" is not
 * matched.
 */
using System.Text.RegularExpressions;
using CYRINO.Contracts.Redact.Contracts;

namespace CYRINO.Contracts.Redact;

public partial class NumberWithComaRedactionContract<T> : IRedactionPhraseProfile<T>
	where T : class
{
	public static IRedactionPhraseProfile<T> GetCompiledRegex() => new NumberWithComaRedactionContract<T>();

	[GeneratedRegex(@"(?<!(?:\border\s|#|\[|\d|[.,]))(?<![A-Za-z])[-+]?\d(?:[\d,]*\d)?(?:\.\d+)?(?!\w)",
		RegexOptions.IgnoreCase)]
	public partial Regex CompiledRegex();
}

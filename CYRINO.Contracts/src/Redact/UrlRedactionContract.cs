using System.Text.RegularExpressions;
using CYRINO.Contracts.Redact.Contracts;

namespace CYRINO.Contracts.Redact;

public partial class UrlRedactionContract<T> : IRedactionPhraseProfile<T>
	where T : class
{
	public static IRedactionPhraseProfile<T> GetCompiledRegex() => new UrlRedactionContract<T>();

	[GeneratedRegex(
		@"https?://[A-Z0-9](?:[A-Z0-9-]{0,61}[A-Z0-9])?(?:\.[A-Z0-9](?:[A-Z0-9-]{0,61}[A-Z0-9])?)*(?::\d{1,5})?(?:/[^\s<>""'\]\)]*)?",
		RegexOptions.IgnoreCase)]
	public partial Regex CompiledRegex();
}

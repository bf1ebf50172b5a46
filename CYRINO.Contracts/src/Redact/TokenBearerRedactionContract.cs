/*
 * Matches sensitive query parameters that follow '?' or '&'. In "?api_key=abc123&x=1", group 1 is
 * "?api_key=" and the matched value is "abc123", which stops before the next '&', whitespace, a
 * quote or '#'.
 */
using System.Text.RegularExpressions;
using CYRINO.Contracts.Redact.Contracts;

namespace CYRINO.Contracts.Redact;

public partial class TokenBearerRedactionContract<T> : IRedactionPhraseProfile<T>
	where T : class
{
	public static IRedactionPhraseProfile<T> GetCompiledRegex() => new TokenBearerRedactionContract<T>();

	[GeneratedRegex(@"([?&](?:t|token|key|apikey|api_key|access_token|refresh_token|password|secret|client_secret|code)=)[^&\s""'#]+",
		RegexOptions.IgnoreCase)]
	public partial Regex CompiledRegex();
}

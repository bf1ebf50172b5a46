/*
 * Matches secret key-value pairs such as "password": "hunter2". Group 1 holds the key, any quote
 * and the ':' or '=' separator, which keeps it apart from the value. The value runs up to
 * whitespace, a comma, a quote, ';' or '}'.
 */
using System.Text.RegularExpressions;
using CYRINO.Contracts.Redact.Contracts;

namespace CYRINO.Contracts.Redact;

public partial class SecretKeyValueRedactionContract<T> : IRedactionPhraseProfile<T>
	where T : class
{
	public static IRedactionPhraseProfile<T> GetCompiledRegex() => new SecretKeyValueRedactionContract<T>();

	[GeneratedRegex(@"((?:password|secret|api[_-]?key|access[_-]?token|refresh[_-]?token|client[_-]?secret|code)[""']?\s*[:=]\s*[""']?)[^\s,""';}]+",
		RegexOptions.IgnoreCase)]
	public partial Regex CompiledRegex();
}

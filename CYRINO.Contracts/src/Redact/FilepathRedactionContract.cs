/*
 * Matches file paths in two forms. One is a dotted name followed by one or more slash segments, as
 * in "host.net/a/b.txt". The other is a relative path starting "./" or "../", as in
 * "../conf/app.json".
 */
using System.Text.RegularExpressions;
using CYRINO.Contracts.Redact.Contracts;

namespace CYRINO.Contracts.Redact;

public partial class FilepathRedactionContract<T> : IRedactionPhraseProfile<T>
	where T : class
{
	public static IRedactionPhraseProfile<T> GetCompiledRegex() => new FilepathRedactionContract<T>();

	[GeneratedRegex(
		@"(?<![A-Z0-9._%+\-])(?:[A-Z0-9_-]+(?:\.[A-Z0-9_-]+)+(?:/[A-Z0-9_.-]+)+|\.{1,2}/[A-Z0-9_.-]+(?:/[A-Z0-9_.-]+)*)",
		RegexOptions.IgnoreCase)]
	public partial Regex CompiledRegex();
}

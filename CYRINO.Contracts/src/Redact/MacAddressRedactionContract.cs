/*
 * Matches six hex pairs joined by colons or hyphens. Separators may be mixed, as in
 * "aa:bb-cc:dd:ee:ff", and the lookarounds reject a pair sitting inside a longer hex run.
 */
using System.Text.RegularExpressions;
using CYRINO.Contracts.Redact.Contracts;

namespace CYRINO.Contracts.Redact;

public partial class MacAddressRedactionContract<T> : IRedactionPhraseProfile<T>
	where T : class
{
	public static IRedactionPhraseProfile<T> GetCompiledRegex() => new MacAddressRedactionContract<T>();

	[GeneratedRegex(@"(?<![A-Z0-9:-])(?:[0-9A-F]{2}[:-]){5}[0-9A-F]{2}(?![A-F0-9:-])",
		RegexOptions.IgnoreCase)]
	public partial Regex CompiledRegex();
}

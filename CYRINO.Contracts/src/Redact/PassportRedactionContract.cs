/*
 * Matches standalone runs of 6 to 9 uppercase letters or digits, as in "AB12345". The lookahead
 * needs a digit somewhere from the match start onward, and lowercase is never matched.
 */
using System.Text.RegularExpressions;
using CYRINO.Contracts.Redact.Contracts;

namespace CYRINO.Contracts.Redact;

public partial class PassportRedactionContract<T> : IRedactionPhraseProfile<T>
	where T : class
{
	public static IRedactionPhraseProfile<T> GetCompiledRegex() => new PassportRedactionContract<T>();

	[GeneratedRegex(@"(?<![A-Z0-9])(?=.*[0-9])[A-Z0-9]{6,9}(?![A-Z0-9])")]
	public partial Regex CompiledRegex();
}

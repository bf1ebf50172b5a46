/*
 * Matches phone numbers: a 2 to 4 digit prefix with an optional '+', an area group that may sit in
 * parentheses, then digits, spaces or hyphens ending in a digit, as in "+12 345 678 9012".
 */
using System.Text.RegularExpressions;
using CYRINO.Contracts.Redact.Contracts;

namespace CYRINO.Contracts.Redact;

public partial class PhoneRedactionContract<T> : IRedactionPhraseProfile<T>
	where T : class
{
	public static IRedactionPhraseProfile<T> GetCompiledRegex() => new PhoneRedactionContract<T>();

	[GeneratedRegex(@"(?<!\w)(?:\+?\d{2,4})(?:\(?\d{2,}\)?)[\d -]{4,20}\d(?![-\dA-Z])")]
	public partial Regex CompiledRegex();
}

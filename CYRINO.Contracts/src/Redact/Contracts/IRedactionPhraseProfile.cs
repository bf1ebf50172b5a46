/*
 * Contract for a per-class profile that yields a compiled regex.
 */
using System.Text.RegularExpressions;

namespace CYRINO.Contracts.Redact.Contracts;

public interface IRedactionPhraseProfile<T>
	where T : class
{
	Regex CompiledRegex();
}

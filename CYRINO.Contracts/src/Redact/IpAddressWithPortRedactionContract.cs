using System.Text.RegularExpressions;
using CYRINO.Contracts.Redact.Contracts;

namespace CYRINO.Contracts.Redact;

public partial class IpAddressWithPortRedactionContract<T> : IRedactionPhraseProfile<T>
	where T : class
{
	public static IRedactionPhraseProfile<T> GetCompiledRegex() => new IpAddressWithPortRedactionContract<T>();

	[GeneratedRegex(@"(?<![\dA-Z:])(?:\d{1,3}\.){3}\d{1,3}:\d{1,5}")]
	public partial Regex CompiledRegex();
}

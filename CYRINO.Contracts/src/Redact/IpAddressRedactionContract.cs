using System.Text.RegularExpressions;
using CYRINO.Contracts.Redact.Contracts;

namespace CYRINO.Contracts.Redact;

public partial class IpAddressRedactionContract<T> : IRedactionPhraseProfile<T>
	where T : class
{
	public static IRedactionPhraseProfile<T> GetCompiledRegex() => new IpAddressRedactionContract<T>();

	[GeneratedRegex(@"(?<![:\dA-Z.])(?:\d{1,3}\.){3}\d{1,3}(?![:\dA-Z])")]
	public partial Regex CompiledRegex();
}

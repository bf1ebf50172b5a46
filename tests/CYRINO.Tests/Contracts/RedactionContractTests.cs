/*
 * Checks that each redaction contract's compiled pattern finds one lower-case sample of its kind
 * inside a short sentence. The samples are an email address, a URL, a relative file path, a UUID
 * and a colon-separated MAC address.
 */
using CYRINO.Contracts.Redact;

namespace CYRINO.Tests.Contracts;

public sealed class RedactionContractTests
{
    [Fact]
    public void Lower_case_addresses_ids_and_paths_are_found_for_redaction()
    {
        // The contracts are closed over object because only their static regex is used.
        // Assert.Matches passes when the pattern matches anywhere in the text, not only the whole
        // string.
        Assert.Matches(EmailRedactionContract<object>.GetCompiledRegex().CompiledRegex(), "sent to jane.doe@example.com");
        Assert.Matches(UrlRedactionContract<object>.GetCompiledRegex().CompiledRegex(), "GET https://example.com/quotes");
        Assert.Matches(FilepathRedactionContract<object>.GetCompiledRegex().CompiledRegex(), "wrote ./logs/app.log");
        Assert.Matches(UuidRedactionContract<object>.GetCompiledRegex().CompiledRegex(), "id 3f2504e0-4f89-41d3-9a0c-0305e82c3301");
        Assert.Matches(MacAddressRedactionContract<object>.GetCompiledRegex().CompiledRegex(), "nic 00:1a:2b:3c:4d:5e up");
    }
}

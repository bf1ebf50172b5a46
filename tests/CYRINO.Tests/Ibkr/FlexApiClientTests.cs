using CYRINO.Contracts.Exceptions;
using CYRINO.Contracts.Requests.Flex;
using CYRINO.Ibkr.Flex;
using CYRINO.Tests.WebClients;
using Microsoft.Extensions.Logging.Abstractions;

namespace CYRINO.Tests.Ibkr;

/// <summary>Alone, after the parallel tests: LT_SERVICES_URL is process-wide and another stand-in fixture clears it when done.</summary>
[CollectionDefinition("Flex", DisableParallelization = true)]
public class FlexCollection;

/// <summary>
/// Runs in the Flex collection, which has parallelization disabled.
/// </summary>
[Collection("Flex")]
public class FlexApiClientTests(WebServicesFixture services) : IClassFixture<WebServicesFixture>
{
    private static FlexApiClient CreateClient() =>
        new(FlexApiClient.CreateHttpClient(logger: NullLogger.Instance), TimeProvider.System, NullLogger<FlexApiClient>.Instance);

    [Fact]
    public async Task Activity_statement_is_fetched_once_generated_and_parsed()
    {
        // A 30-day window that ends yesterday, dated in UTC.
        var today = DateOnly.FromDateTime(DateTime.UtcNow);

        var statement = await CreateClient().GetStatementAsync(new FlexStatementRequest
        {
            Token = "123456789012345678901234", QueryId = "987654", From = today.AddDays(-30), To = today.AddDays(-1),
        });

        Assert.True(statement.HasNavSection);
        Assert.NotEmpty(statement.Nav);
        // Every NAV row must carry a positive total.
        Assert.All(statement.Nav, x => Assert.True(x.Total > 0));
    }

    [Fact]
    public async Task A_refused_token_fails_with_IBs_code_and_asks_the_user_to_act()
    {
        // A token the service refuses must surface as FlexServiceException with the service's
        // error code, marked as needing the user to act.
        var error = await Assert.ThrowsAsync<FlexServiceException>(() =>
            CreateClient().GetStatementAsync(new FlexStatementRequest { Token = "bad", QueryId = "987654" }));

        Assert.Equal(1015, error.ErrorCode);
        Assert.True(error.NeedsUserAction);
    }
}

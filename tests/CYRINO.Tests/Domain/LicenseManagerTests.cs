using CYRINO.Contracts.Dtos.AppAccount;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.IProcesses;
using CYRINO.Contracts.Requests.License;
using CYRINO.Domain.Managers;
using CYRINO.Polar;
using CYRINO.Tests.WebClients;
using Microsoft.Extensions.Logging.Abstractions;

namespace CYRINO.Tests.Domain;

/// <summary>Runs alone: the web stand-in fixture sets LT_SERVICES_URL for the whole process.</summary>
[CollectionDefinition("LicenseServer", DisableParallelization = true)]
public class LicenseServerCollection;

[Collection("LicenseServer")]
public class LicenseManagerTests : IClassFixture<WebServicesFixture>
{
    [Fact]
    public async Task The_licence_asks_only_the_licence_server_whatever_LT_SERVICES_URL_says_and_stays_closed_offline()
    {
        DomainHost.UseValidators();
        // Answers the CurrentVersion property getter with a fixed version.
        var (updater, updaterFake) = Fake<IAppUpdater>.Create();
        updaterFake.Answers["get_CurrentVersion"] = _ => "1.4.0";
        var (account, accountFake) = Fake<IAppAccountManager>.Create();
        // The account side accepts any key, so only the Polar call can decide the result.
        accountFake.Answers[nameof(IAppAccountManager.CheckLicenseKeyAsync)] = _ => Task.FromResult(new AccountKeyCheckResultDto { IsAccepted = true });
        accountFake.Answers[nameof(IAppAccountManager.GetUsername)] = _ => "trader@example.com";
        // The repository is kept so the end of the test can show that no licence was saved.
        var repository = new MemoryLicenseRepository();
        LicenseManager Create(PolarApiClient client) => new(client, repository, account, updater, TimeProvider.System, NullLogger<LicenseManager>.Instance);

        // As the program builds it, the client has no organization and the gate stops at once.
        Assert.Equal(LicenseStartStep.Failed, (await Create(new PolarApiClient(PolarApiClient.CreateHttpClient())).StartAsync()).Step);

        // Offline: the connection is refused wherever the request was sent.
        Uri? asked = null;
        // The connect callback records the first request's URI and then throws, so no network
        // connection is ever made and the target host can still be checked.
        var offline = new SocketsHttpHandler { ConnectCallback = (context, _) => { asked = context.InitialRequestMessage.RequestUri; throw new HttpRequestException("offline"); } };
        // A random organization id gets past the early stop that the client without one hits.
        var licence = Create(new PolarApiClient(PolarApiClient.CreateHttpClient(offline), Guid.NewGuid().ToString()));
        var result = await licence.ActivateAsync(new ActivateLicenseRequest { Key = "WS-1234-5678" });

        // The fixture's LT_SERVICES_URL is set, yet the licence request still went to
        // api.polar.sh.
        Assert.Equal("api.polar.sh", asked?.Host);
        Assert.True(licence.IsRequired);
        Assert.False(result.IsActivated);
        // A refused connection is reported as unreachable, not as a rejected key, and the licence
        // stays required and unlicensed.
        Assert.True(result.IsUnreachable);
        Assert.False(licence.Status.IsLicensed);
        Assert.Null(repository.License);
    }
}

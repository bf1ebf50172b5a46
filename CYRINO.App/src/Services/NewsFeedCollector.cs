using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.News;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace CYRINO.App.Services;

/// <summary>
/// Keeps the broad-tape headlines flowing into the news archive while no news widget is open.
/// </summary>
public class NewsFeedCollector : BackgroundService
{
    private static readonly TimeSpan RetryDelay = TimeSpan.FromMinutes(1);
    private readonly INewsManager _newsManager;
    private readonly TimeProvider _timeProvider;
    private readonly ILogger<NewsFeedCollector> _logger;

    public NewsFeedCollector(INewsManager newsManager, TimeProvider timeProvider, ILogger<NewsFeedCollector> logger)
    {
        _newsManager = newsManager;
        _timeProvider = timeProvider;
        _logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                var providers = await _newsManager.GetBroadTapeProvidersAsync(await _newsManager.GetProvidersAsync(stoppingToken), stoppingToken);
                if (providers.Count > 0)
                {
                    await foreach (var _ in _newsManager.SubscribeHeadlinesAsync(new SubscribeNewsRequest { Providers = providers }, stoppingToken))
                    {
                    }
                }
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                _logger.LogWarning(ex, "The news feed stopped; retrying in {Delay}", RetryDelay);
            }
            await Task.Delay(RetryDelay, _timeProvider, stoppingToken);
        }
    }
}

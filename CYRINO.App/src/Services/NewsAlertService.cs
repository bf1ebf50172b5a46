using CYRINO.Contracts.Dtos.News;
using CYRINO.Contracts.Interfaces.IManagers;
using Microsoft.Extensions.Hosting;

namespace CYRINO.App.Services;

/// <summary>
/// Checks each batch of archived headlines against the news alert rules.
/// </summary>
public class NewsAlertService : IHostedService
{
    private readonly INewsArchiveManager _newsArchiveManager;
    private readonly INewsAlertManager _newsAlertManager;

    public NewsAlertService(INewsArchiveManager newsArchiveManager, INewsAlertManager newsAlertManager)
    {
        _newsArchiveManager = newsArchiveManager;
        _newsAlertManager = newsAlertManager;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        _newsArchiveManager.HeadlinesAdded += OnHeadlinesAdded;
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        _newsArchiveManager.HeadlinesAdded -= OnHeadlinesAdded;
        return Task.CompletedTask;
    }

    private void OnHeadlinesAdded(IReadOnlyList<NewsHeadlineDto> headlines)
    {
        if (_newsAlertManager.HasRules) _newsAlertManager.OnHeadlines(headlines);
    }
}

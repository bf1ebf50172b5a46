using System;
using CYRINO.Contracts.Enums;
using Microsoft.Extensions.DependencyInjection;

namespace CYRINO.App.Workspace;

/// <summary>
/// Resolves a widget's view model from the service provider, by the type its
/// catalog entry names.
/// </summary>
public class WidgetViewModelFactory
{
    private readonly IServiceProvider _services;

    /// <summary>
    /// Holds the provider so view models are resolved on demand rather than at construction.
    /// </summary>
    public WidgetViewModelFactory(IServiceProvider services)
    {
        _services = services;
    }

    // An unregistered view model type throws here.
    public object Create(WorkspaceTool tool) =>
        _services.GetRequiredService(WidgetCatalog.Get(tool).ViewModelType);
}

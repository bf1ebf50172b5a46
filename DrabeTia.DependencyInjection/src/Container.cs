using Microsoft.Extensions.Hosting;

namespace DrabeTia.DependencyInjection;

/// <summary>
/// The built host's service provider, for code that cannot take constructor injection.
/// </summary>
public static class Container
{
    public static IServiceProvider? ServiceProvider { get; set; }
}

public static class HostExtensions
{
    public static void UseDrabeTiaDependencyInjection(this IHost host) => Container.ServiceProvider = host.Services;
}

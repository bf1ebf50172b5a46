using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace DrabeTia.DependencyInjection;

/// <summary>
/// Registers by convention, from the entry assembly and the assemblies in baseDirectory whose file
/// name starts with assemblyPrefix: each validator as a singleton under its closed
/// DrabeTiaValidatorBase&lt;T&gt; base, and each class X implementing IX as a singleton IX -> X.
/// Services already registered are kept.
/// </summary>
public static class AssemblyScan
{
    private const string ValidatorBase = "DrabeTia.Validation.Domain.DrabeTiaValidatorBase`1";

    public static void AddConventionServices(IServiceCollection services, Assembly entry, string baseDirectory, string assemblyPrefix)
    {
        var assemblies = new List<Assembly> { entry };
        foreach (var path in Directory.EnumerateFiles(baseDirectory, assemblyPrefix + "*.dll").Order())
        {
            var name = AssemblyName.GetAssemblyName(path);
            if (assemblies.All(a => a.GetName().Name != name.Name))
                assemblies.Add(Assembly.Load(name));
        }

        foreach (var type in assemblies.SelectMany(GetTypes)
                     .Where(t => t is { IsClass: true, IsAbstract: false, IsGenericTypeDefinition: false }))
        {
            if (GetValidatorBase(type) is { } validatorBase)
                services.TryAddSingleton(validatorBase, type);
            else if (type.GetInterface("I" + type.Name) is { } contract)
                services.TryAddSingleton(contract, type);
        }
    }

    private static Type? GetValidatorBase(Type type)
    {
        for (var t = type.BaseType; t is not null; t = t.BaseType)
        {
            if (t.IsGenericType && t.GetGenericTypeDefinition().FullName == ValidatorBase)
                return t;
        }
        return null;
    }

    private static IEnumerable<Type> GetTypes(Assembly assembly)
    {
        try { return assembly.GetTypes(); }
        catch (ReflectionTypeLoadException e) { return e.Types.OfType<Type>(); }
    }
}

using System.Collections;
using System.Collections.Concurrent;
using System.Reflection;
using DrabeTia.Mapper.Contracts;

namespace DrabeTia.Mapper.Domain;

/// <summary>
/// Maps through the ILSCoreMapper implementation for the source's runtime type (or its nearest
/// base type) and the destination type, found in the loaded assemblies. A null source maps to null.
/// </summary>
public static class Extensions
{
    private static readonly ConcurrentDictionary<(Type Source, Type Dest), Func<object, object?>> Mappers = new();

    public static TDest ToMapped<TSource, TDest>(this TSource source)
        => source is null ? default! : (TDest)Map(source, typeof(TDest))!;

    public static TDest ToMapped<TDest>(this object? source)
        => source is null ? default! : (TDest)Map(source, typeof(TDest))!;

    public static List<TDest> ToMappedList<TSource, TDest>(this IEnumerable<TSource>? source)
        => source is null ? [] : source.Select(x => x.ToMapped<TSource, TDest>()).ToList();

    public static List<TDest> ToMappedList<TDest>(this IEnumerable? source)
        => source is null ? [] : source.Cast<object?>().Select(x => x.ToMapped<TDest>()).ToList();

    private static object? Map(object source, Type dest)
        => Mappers.GetOrAdd((source.GetType(), dest), key => Find(key.Source, key.Dest))(source);

    private static Func<object, object?> Find(Type source, Type dest)
    {
        var mapperAssembly = typeof(ILSCoreMapper<,>).Assembly.GetName().Name;
        var types = AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => !a.IsDynamic && a.GetReferencedAssemblies().Any(r => r.Name == mapperAssembly))
            .SelectMany(GetTypes)
            .Where(t => t is { IsClass: true, IsAbstract: false, IsGenericTypeDefinition: false } && t.GetConstructor(Type.EmptyTypes) is not null)
            .ToList();

        for (var s = source; s is not null; s = s.BaseType)
        {
            var contract = typeof(ILSCoreMapper<,>).MakeGenericType(s, dest);
            if (types.FirstOrDefault(contract.IsAssignableFrom) is { } mapper)
            {
                return (Func<object, object?>)typeof(Extensions).GetMethod(nameof(Bind), BindingFlags.NonPublic | BindingFlags.Static)!
                    .MakeGenericMethod(s, dest).Invoke(null, [Activator.CreateInstance(mapper)])!;
            }
        }

        throw new InvalidOperationException($"No ILSCoreMapper<{source.FullName}, {dest.FullName}> found in the loaded assemblies.");
    }

    private static Func<object, object?> Bind<TSource, TDest>(ILSCoreMapper<TSource, TDest> mapper)
        => source => mapper.ToMapped((TSource)source);

    private static IEnumerable<Type> GetTypes(Assembly assembly)
    {
        try { return assembly.GetTypes(); }
        catch (ReflectionTypeLoadException e) { return e.Types.OfType<Type>(); }
    }
}

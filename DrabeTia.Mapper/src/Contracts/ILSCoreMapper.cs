namespace DrabeTia.Mapper.Contracts;

/// <summary>
/// Maps one TSource to a new TDest. Implementations need a public parameterless constructor to be
/// found by the ToMapped extensions.
/// </summary>
public interface ILSCoreMapper<TSource, TDest>
{
    TDest ToMapped(TSource source);
}

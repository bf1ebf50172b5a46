namespace DrabeTia.Validation.Contracts
{
    /// <summary>
    /// Marker for a validator of requests of type T.
    /// </summary>
    public interface ILSCoreValidator<T>
    {
    }
}

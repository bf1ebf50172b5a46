using FluentValidation;
using DrabeTia.Validation.Contracts;

namespace DrabeTia.Validation.Domain;

/// <summary>
/// Base class for all validators. Inherits FluentValidation.AbstractValidator&lt;TRequest&gt;.
/// </summary>
public class DrabeTiaValidatorBase<TRequest> : AbstractValidator<TRequest>, ILSCoreValidator<TRequest>
    where TRequest : class
{
    /// <summary>
    /// Rules are added in derived constructors; this base defines none, so it validates everything
    /// as passing.
    /// </summary>
    public DrabeTiaValidatorBase()
    {

    }
}

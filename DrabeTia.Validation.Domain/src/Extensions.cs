/*
 * Validates any reference-type object by resolving its validator from the static service provider,
 * which must be initialized first, and throws a bad-request exception carrying the serialized
 * errors when validation fails.
 */
using FluentValidation.Results;
using DrabeTia.DependencyInjection;
using DrabeTia.Exceptions;
using DrabeTia.Validation.Contracts;
using Newtonsoft.Json;

namespace DrabeTia.Validation.Domain;

public static class Extensions
{
    public static void Validate<T>(this T sender)
        where T : class
    {
        if (Container.ServiceProvider == null)
        {
            throw new InvalidOperationException(
                "To be able to use Validate method, you must call " +
                "IHost.UseDrabeTiaDependencyInjection() as first method after you build application.");
        }

        // The lookup uses the exact closed type DrabeTiaValidatorBase<T>, so a validator
        // registered only under another service type yields null here.
        var validator = (DrabeTiaValidatorBase<T>?)Container.ServiceProvider
            .GetService(typeof(DrabeTiaValidatorBase<T>));

        if (validator == null)
        {
            throw new InvalidOperationException(
                $"No validator registered for {typeof(T).FullName}. " +
                $"Ensure a class deriving from DrabeTiaValidatorBase<{typeof(T).Name}> exists in a scanned assembly.");
        }

        ValidationResult result = validator.Validate(sender);
        if (result.IsValid == false)
        {
            // Errors become JSON in the exception message; a valid result returns silently.
            throw new DrabeTiaBadRequestException(JsonConvert.SerializeObject(result.Errors));
        }
    }
}

using DrabeTia.DependencyInjection;
using DrabeTia.Exceptions;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using FluentValidation;
using Microsoft.Extensions.Hosting;

namespace CYRINO.Tests.DrabeTia;

public enum SampleValidationCodes
{
    [DrabeTiaValidationMessage("Name must be specified.")]
    NameNotSpecified,
}

public class SampleRequest
{
    public string? Name { get; set; }
}

public class SampleRequestValidator : DrabeTiaValidatorBase<SampleRequest>
{
    public SampleRequestValidator()
    {
        RuleFor(x => x.Name)
            .Must(x => !string.IsNullOrWhiteSpace(x))
            .WithMessage(SampleValidationCodes.NameNotSpecified.GetValidationMessage());
    }
}

public class ValidationTests
{
    [Fact]
    public void Validate_finds_the_scanned_validator_and_throws_bad_request_with_the_rule_message()
    {
        var builder = Host.CreateApplicationBuilder();
        AssemblyScan.AddConventionServices(builder.Services, typeof(ValidationTests).Assembly, AppContext.BaseDirectory, "CYRINO");
        builder.Build().UseDrabeTiaDependencyInjection();

        new SampleRequest { Name = "ok" }.Validate();
        var ex = Assert.Throws<DrabeTiaBadRequestException>(() => new SampleRequest { Name = " " }.Validate());

        Assert.Contains(SampleValidationCodes.NameNotSpecified.GetValidationMessage(), ex.Message);
    }
}

/*
 * Validates a broker connection request. The request must carry the configuration section that
 * matches its Broker kind, and any section that is present is then checked on its own.
 */
using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Enums.ValidationCodes;
using CYRINO.Contracts.Requests.Ctrader;
using CYRINO.Contracts.Requests.Connection;

namespace CYRINO.Domain.Validators.Connection;

public class BrokerConnectRequestValidator : DrabeTiaValidatorBase<BrokerConnectRequest>
{
    public BrokerConnectRequestValidator()
    {
        // Any broker kind other than the two listed fails, even if a config section is supplied.
        // The failure message includes the broker kind's name.
        RuleFor(x => x)
            .Must(x =>
                x.Broker switch
                {
                    BrokerKind.InteractiveBrokers => x.Ibkr != null,
                    BrokerKind.CTrader => x.CTrader != null,
                    _ => false,
                })
            .WithMessage((BrokerConnectRequest x) =>
                ConnectionValidationCodes.BrokerConfigMissing.GetValidationMessage(x.Broker.ToString())
            );

        // Host, port and client id checks are delegated to ConnectRequestValidator. This also runs
        // when Broker is CTrader but an Ibkr section is also present.
        RuleFor(x => x.Ibkr)
            .SetValidator(new ConnectRequestValidator())
            .When(x => x.Ibkr != null);

        // The When guard keeps this rule from running while CTrader is null, so the null-forgiving
        // access is not reached in that case.
        RuleFor(x => x.CTrader!.AccountId)
            .GreaterThan(0L)
            .WithMessage(CtraderValidationCodes.AccountIdRequired.GetValidationMessage())
            .When(x => x.CTrader != null);
    }
}

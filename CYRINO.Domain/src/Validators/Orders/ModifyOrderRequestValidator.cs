/*
 * Validates a request to modify an existing order. The only rule that always runs requires Order
 * to be present; the other rules are registered under a guard on Order being non-null, because
 * several of them read request.Order. Quantity must be positive and lie within the filled amount,
 * volume limits and step. Prices must be positive and changeable on the order, and the request
 * must produce a non-empty change.
 */
using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Requests.Orders;

namespace CYRINO.Domain.Validators.Orders;

public class ModifyOrderRequestValidator : DrabeTiaValidatorBase<ModifyOrderRequest>
{
	public ModifyOrderRequestValidator()
	{
		RuleFor(x => x.Order)
			.NotNull()
			.WithMessage(ValidationCodes.OrderValidationCodes.ModifyOrderIsRequired.GetValidationMessage());

		When(x => x.Order != null, AddOrderRules);
	}

	private void AddOrderRules()
	{
		RuleFor(x => x.Quantity)
			.GreaterThan(0)
			.When(x => x.Quantity.HasValue)
			.WithMessage(ValidationCodes.OrderValidationCodes.InvalidOrderQuantity.GetValidationMessage());

		// A null Quantity makes the lifted comparison false, so this rule and the volume rules
		// below skip it. Example: Filled 5 rejects Quantity 5 and accepts 6.
		RuleFor(x => x.Quantity)
			.Must((request, quantity) => quantity > request.Order.Filled)
			.When(x => x.Quantity > 0 && x.Order.Filled > 0)
			.WithMessage(request => ValidationCodes.OrderValidationCodes.OrderQuantityLessFilled.GetValidationMessage(request.Order.Filled.FormatInput()));

		// Zero or null limits disable the bound, so MinVolume!.Value in the message is only read
		// when MinVolume is positive.
		RuleFor(x => x.Quantity)
			.Must((request, quantity) => quantity >= request.MinVolume)
			.When(x => x.Quantity > 0 && x.MinVolume > 0)
			.WithMessage(request => ValidationCodes.OrderValidationCodes.OrderQuantityLessMin.GetValidationMessage(request.MinVolume!.Value.FormatInput()));

		RuleFor(x => x.Quantity)
			.Must((request, quantity) => quantity <= request.MaxVolume)
			.When(x => x.Quantity > 0 && x.MaxVolume > 0)
			.WithMessage(request => ValidationCodes.OrderValidationCodes.OrderQuantityGreaterMax.GetValidationMessage(request.MaxVolume!.Value.FormatInput()));

		RuleFor(x => x.Quantity)
			.Must((request, quantity) => quantity!.Value.IsOnStep(request.VolumeStep))
			.When(x => x.Quantity > 0 && x.VolumeStep > 0)
			.WithMessage(request => ValidationCodes.OrderValidationCodes.OrderQuantityNotMultipleVolumeStep.GetValidationMessage(request.VolumeStep!.Value.FormatInput()));

		RuleFor(x => x.LimitPrice)
			.Must(x => x > 0)
			.When(x => x.LimitPrice.HasValue)
			.WithMessage(ValidationCodes.OrderValidationCodes.InvalidLimitPrice.GetValidationMessage());

		// Checked only for a positive price, so a non-positive one reports just the invalid-price
		// message above.
		RuleFor(x => x.LimitPrice)
			.Must((request, _) => request.Order.CanChangeLimitPrice())
			.When(x => x.LimitPrice > 0)
			.WithMessage(ValidationCodes.OrderValidationCodes.UnableChangeLimitPrice.GetValidationMessage());

		RuleFor(x => x.StopPrice)
			.Must(x => x > 0)
			.When(x => x.StopPrice.HasValue)
			.WithMessage(ValidationCodes.OrderValidationCodes.InvalidStopLimit.GetValidationMessage());

		RuleFor(x => x.StopPrice)
			.Must((request, _) => request.Order.CanChangeStopPrice())
			.When(x => x.StopPrice > 0)
			.WithMessage(ValidationCodes.OrderValidationCodes.UnableChangeStopPrice.GetValidationMessage());

		// The lifted comparison null <= 0 is false, so omitted fields pass this guard. The check
		// is skipped only when a supplied value is non-positive, which an earlier rule already
		// rejects.
		RuleFor(x => x)
			.Must(x => !x.GetOrderChange().IsEmpty())
			.When(x => !(x.Quantity <= 0) && !(x.LimitPrice <= 0) && !(x.StopPrice <= 0))
			.WithMessage(ValidationCodes.OrderValidationCodes.TryingModifyWholeOrder.GetValidationMessage());
	}
}

/*
 * Builds a gamma exposure snapshot for one underlying and expiry. It fetches the option chain,
 * keeps the strikes of the requested expiration around the spot price, and reads market data for
 * every contract in parallel, limited by the free market data lines. A read that fails still fills
 * its slot with an option built from the contract alone, so the array stays aligned with the
 * contracts. The result is built from whatever arrived, and an error surfaces only when no option
 * data was received at all.
 */
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.GammaExposure;
using CYRINO.Contracts.Dtos.Options;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.GammaExposure;
using CYRINO.Contracts.Requests.Options;
using DrabeTia.Exceptions;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using Microsoft.Extensions.Logging;
using System.Runtime.ExceptionServices;

namespace CYRINO.Domain.Managers;

public class GammaExposureManager : IGammaExposureManager
{
    private IOptionChainManager _optionChainManager;
    private IMarketDataManager _marketDataManager;
    private TimeProvider _timeProvider;
    private ILogger<GammaExposureManager> _logger;

    #region Constructors

    public GammaExposureManager(IOptionChainManager optionChainManager, IMarketDataManager marketDataManager,
        TimeProvider timeProvider, ILogger<GammaExposureManager> logger)
    {
        _optionChainManager = optionChainManager;
        _marketDataManager = marketDataManager;
        _timeProvider = timeProvider;
        _logger = logger;
    }
    #endregion

    #region Public Functions

    public async Task<GammaExposureDto> GetGammaExposureAsync(GetGammaExposureRequest request, IProgress<GammaExposureProgressDto>? progress = null,
        CancellationToken cancellationToken = default)
    {
        request.Validate();

        var chain = await _optionChainManager.GetChainAsync(new GetOptionChainRequest
        {
            Underlying = request.Underlying,
            Expiry = request.Expiration,
            TradingClass = request.TradingClass
        }, cancellationToken);

        // Spot must be present and positive, because strikes are picked around it; a missing, zero
        // or negative underlying price rejects the request.
        if (chain.UnderlyingPrice is not { } spot || spot <= 0)
            throw new DrabeTiaBadRequestException(ValidationCodes.GammaExposureValidationCodes.MissingUnderlyingPrice.GetValidationMessage(request.Underlying.Symbol));

        var liveStrikes = new List<OptionStrikeDto>();
        // Keeps only strikes whose expiration matches the request, in case the chain holds other
        // expiries.
        liveStrikes.AddRange(chain.Strikes.Where(x => x.Expiration == request.Expiration));
        var strikes = OptionChainHelpers.AroundPrice(liveStrikes, spot, request.StrikesAroundSpot);

        var contracts = GammaExposureHelpers.GetOptionContracts(strikes);
        // Parallelism comes from the active and maximum line counts of the market data manager;
        // zero means no line is free, and the request is rejected before any read.
        var parallelism = GammaExposureHelpers.GetLineBudget(_marketDataManager.ActiveLines, _marketDataManager.MaxLines);

        if (parallelism == 0)
            throw new DrabeTiaBadRequestException(ValidationCodes.GammaExposureValidationCodes.NoLinesAvailable.GetValidationMessage(_marketDataManager.MaxLines));

        // One slot per contract, written by index i, so results keep contract order whatever order
        // the reads finish in.
        var options = new GammaExposureOptionDto[contracts.Count];
        Exception? firstError = null;
        var done = 0;
        progress?.Report(new GammaExposureProgressDto(0, contracts.Count));

        await Parallel.ForEachAsync(Enumerable.Range(0, contracts.Count), new ParallelOptions
        {
            MaxDegreeOfParallelism = parallelism,
            CancellationToken = cancellationToken
        }, async (i, token) =>
        {
            try
            {
                // Cancellation is not caught here, so it ends the whole loop and propagates to the
                // caller.
                options[i] = await GammaExposureHelpers.ReadOptionAsync(_marketDataManager, contracts[i], GammaExposureConstants.OptionReadTimeout, _timeProvider, token);
            }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                _logger.LogCaught(exception, LogLevel.Debug, nameof(GetGammaExposureAsync));
                // Stores only the first failure; later ones are logged but not kept.
                Interlocked.CompareExchange(ref firstError, exception, null);
                // The slot is still filled, with an option built from the contract alone, so Build
                // sees every contract.
                options[i] = GammaExposureHelpers.ToOption(contracts[i]);
            }

            // Interlocked.Increment gives each callback a distinct count from 1 to Count, though
            // reports may arrive out of order.
            progress?.Report(new GammaExposureProgressDto(Interlocked.Increment(ref done), contracts.Count));
        });

        // The multiplier is taken from the first contract; FirstOrDefault passes null when there
        // are no contracts.
        var result = GammaExposureHelpers.Build(chain.Underlying, request.Expiration, spot, options,
            GammaExposureHelpers.GetMultiplier(contracts.FirstOrDefault()), _timeProvider.GetUtcNow());

        if (result.OptionsReceived > 0)
            return result;

        // Rethrows the first read error with its original stack trace, but only when nothing was
        // received.
        if (firstError is not null)
            ExceptionDispatchInfo.Throw(firstError);

        // Reached when no data arrived and no read threw, for example when there are no contracts
        // at all.
        throw new DrabeTiaBadRequestException(ValidationCodes.GammaExposureValidationCodes.NoMarketDataLines.GetValidationMessage(contracts.Count, request.Underlying.Symbol));
    }
    #endregion
}

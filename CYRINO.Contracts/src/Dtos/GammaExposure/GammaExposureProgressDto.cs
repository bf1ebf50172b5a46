/*
 * Reports progress as a count done out of a total.
 */
namespace CYRINO.Contracts.Dtos.GammaExposure;

public record GammaExposureProgressDto(int Done, int Total);

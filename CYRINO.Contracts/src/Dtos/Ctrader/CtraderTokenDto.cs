/*
 * Holds an access and refresh token pair, both required at creation, with a lifetime.
 */
using System;

namespace CYRINO.Contracts.Dtos.Ctrader;

public class CtraderTokenDto
{
    public required string AccessToken { get; init; }
    public required string RefreshToken { get; init; }
    public TimeSpan ExpiresIn { get; init; }
}

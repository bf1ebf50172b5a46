namespace CYRINO.Contracts.Dtos.Charts;

/// <summary>
/// One frame of the framed footprint-tape wire. `PayloadOffset` + `PayloadLength` address the frame's
/// section of the payload.
/// </summary>
public readonly record struct FootprintTapeFrameDto(DateTimeOffset From, DateTimeOffset To, int Count, int PayloadOffset, int PayloadLength, int End);

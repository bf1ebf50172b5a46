/*
 * Converts a stored chart drawing entity into its DTO and fills the gaps stored rows can leave. A
 * missing instrument key becomes an empty string. A missing style becomes the built-in style for
 * the drawing's kind. Fib levels are filled only for fib kinds.
 */
namespace CYRINO.Contracts.DtoMappings.ChartDrawings;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Dtos.ChartDrawings;
using DrabeTia.Mapper.Contracts;

public class ChartDrawingDtoMapper: ILSCoreMapper<ChartDrawingEntity,ChartDrawingDto>
{
    public ChartDrawingDto ToMapped(ChartDrawingEntity source)
    {
        // FibLevels is empty for any kind IsFib rejects, even if the entity stored levels. For fib
        // kinds, null stored levels fall back to the default levels for that kind. Each point is
        // copied into a new point DTO.
        return new ChartDrawingDto()
        {
            Id = source.Id,
            Broker = source.Broker,
            InstrumentKey = source.InstrumentKey ?? string.Empty,
            ConId = source.ConId,
            Kind = source.Kind,
            Points = source.Points.Select(x => new ChartDrawingPointDto { Time = x.Time, Price = x.Price }).ToList(),
            Text = source.Text,
            // Rows without these fields carry null; give them the built-in defaults instead.
            Style = source.Style is { } style ? Helpers.ChartDrawingHelpers.ToDto(style) : Helpers.ChartDrawingHelpers.GetBuiltInStyle(source.Kind),
            IsLocked = source.IsLocked,
            IsHidden = source.IsHidden,
            FibLevels = Helpers.ChartDrawingHelpers.IsFib(source.Kind)
                ? source.FibLevels is { } levels ? Helpers.ChartDrawingHelpers.ToDtos(levels) : Helpers.ChartDrawingHelpers.GetDefaultFibLevels(source.Kind)
                : [],
        };
    }
}

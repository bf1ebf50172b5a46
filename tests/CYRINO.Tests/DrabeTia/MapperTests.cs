using DrabeTia.Mapper.Contracts;
using DrabeTia.Mapper.Domain;

namespace CYRINO.Tests.DrabeTia;

public class SampleEntity
{
    public string Symbol { get; set; } = "";
    public int Quantity { get; set; }
}

public class SampleDerivedEntity : SampleEntity;

public class SampleDto
{
    public string Symbol { get; set; } = "";
    public int Quantity { get; set; }
}

public class SampleEntityMapper : ILSCoreMapper<SampleEntity, SampleDto>
{
    public SampleDto ToMapped(SampleEntity source) => new() { Symbol = source.Symbol, Quantity = source.Quantity };
}

public class MapperTests
{
    [Fact]
    public void ToMapped_finds_the_mapper_for_the_runtime_source_type_and_keeps_null()
    {
        object source = new SampleDerivedEntity { Symbol = "AAPL", Quantity = 5 };
        SampleEntity? missing = null;

        var dto = source.ToMapped<SampleDto>();

        Assert.Equal(("AAPL", 5), (dto.Symbol, dto.Quantity));
        Assert.Null(missing?.ToMapped<SampleEntity, SampleDto>());
        Assert.Null(missing.ToMapped<SampleDto>());
    }

    [Fact]
    public void ToMappedList_maps_every_item()
    {
        var list = new[] { new SampleEntity { Symbol = "A" }, new SampleEntity { Symbol = "B" } };

        Assert.Equal(["A", "B"], list.ToMappedList<SampleEntity, SampleDto>().Select(x => x.Symbol));
        Assert.Equal(["A", "B"], list.ToMappedList<SampleDto>().Select(x => x.Symbol));
    }
}

/*
 * Checks that a works-dictionary reply deserializes with Newtonsoft into the nested tree of
 * categories, work types and works, with the camelCase keys mapped onto the properties.
 */
using CalriTia.Domain.Works;
using Newtonsoft.Json;
using Xunit;

namespace CalriTia.Tests;

public class DictionaryTests
{
    [Fact]
    public void WorksReplyFillsTheCategoryTypeWorkTree()
    {
        // The second work has a null unitId, which the test expects to stay null, so UnitId must
        // accept null.
        var json = "[{\"id\":1,\"name\":\"Збір\",\"workTypes\":[{\"id\":7,\"name\":\"Ручний\",\"works\":[" +
            "{\"id\":30,\"name\":\"Полуниця\",\"workTypeId\":7,\"unitId\":2,\"countFines\":true,\"isBarcodeScan\":true}," +
            "{\"id\":31,\"name\":\"Малина\",\"workTypeId\":7,\"unitId\":null,\"countFines\":false,\"isBarcodeScan\":false}]}]}]";

        var categories = JsonConvert.DeserializeObject<List<WorkCategory>>(json)!;

        var works = categories.Single().WorkTypes.Single().Works;
        Assert.Equal("Ручний", categories[0].WorkTypes[0].Name);
        Assert.Equal(2, works.Count);
        Assert.Equal(("Полуниця", 7, 2, true, true), (works[0].Name, works[0].WorkTypeId, works[0].UnitId, works[0].CountFines, works[0].IsBarcodeScan));
        Assert.Null(works[1].UnitId);
    }
}

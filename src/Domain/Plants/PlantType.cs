/*
 * A plant type; unlike its siblings, PlantSorts has no default and may be null.
 */
namespace CalriTia.Domain.Plants
{
    public class PlantType
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public List<PlantSort>? PlantSorts { get; set; }
    }
}

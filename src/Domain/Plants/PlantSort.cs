/*
 * A plant sort, the leaf below PlantType, by id and name.
 */
namespace CalriTia.Domain.Plants
{
    public class PlantSort
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}

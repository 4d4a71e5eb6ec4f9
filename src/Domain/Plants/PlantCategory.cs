/*
 * A plant category with its plant types; the list starts empty.
 */
namespace CalriTia.Domain.Plants
{
    public class PlantCategory
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public List<PlantType> PlantTypes { get; set; } = new List<PlantType>();
    }
}

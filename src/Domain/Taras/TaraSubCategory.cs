/*
 * A tara subcategory with its taras; the Taras list has no default.
 */
namespace CalriTia.Domain.Taras
{
    public class TaraSubCategory
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public List<Tara> Taras { get; set; }
    }
}

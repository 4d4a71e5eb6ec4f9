/*
 * A tara category whose TaraTypes list holds subcategories; it has no default.
 */
namespace CalriTia.Domain.Taras
{
    public class TaraCategory
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public List<TaraSubCategory> TaraTypes { get; set; }
    }
}

/*
 * Plain data row with a name, id, count and an optional plant sort id, and no behavior.
 */
namespace CalriTia.Domain.Fields
{
    public class FieldRow
    {
        public FieldRow()
        {
        }

        public string Name { get; set; }
        public int Id { get; set; }
        public int Count { get; set; }

        public int? PlantSortId { get; set; }
    }
}

/*
 * One part of a Field, its FieldRows list starting empty.
 */
namespace CalriTia.Domain.Fields
{
    public class FieldPart
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public List<FieldRow> FieldRows { get; set; } = new List<FieldRow>();
    }
}

/*
 * A field split into parts, each FieldPart holding its own rows.
 */
namespace CalriTia.Domain.Fields
{
    public class Field
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public List<FieldPart> FieldParts { get; set; } = new List<FieldPart>();
    }
}

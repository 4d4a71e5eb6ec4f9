/*
 * An id and a name, with no further data or behaviour.
 */
namespace CalriTia.Domain
{
    public class Unit
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}

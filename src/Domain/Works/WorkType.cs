/*
 * A work type holding its works; the list starts empty, not null.
 */
namespace CalriTia.Domain.Works
{
    public class WorkType
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public List<Work> Works { get; set; } = new List<Work>();
    }
}

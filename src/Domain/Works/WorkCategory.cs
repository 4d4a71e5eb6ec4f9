/*
 * Top of the work tree: a category holding work types, each with works.
 */
namespace CalriTia.Domain.Works
{
    public class WorkCategory
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public List<WorkType> WorkTypes { get; set; } = new List<WorkType>();
    }
}

namespace CalriTia.Domain.Works
{
    public class WorkType
    {
        public int Id { get; set; }
    }
}

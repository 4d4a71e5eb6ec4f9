namespace CalriTia.Domain.Works
{
    public class Work
    {
        public int Id { get; set; }
    }
}

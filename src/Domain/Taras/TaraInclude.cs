namespace CalriTia.Domain.Taras
{
    /// <summary>
    /// Count of tara TaraIncludedId held inside tara TaraId.
    /// </summary>
    public class TaraInclude
    {
        public int Id { get; set; }
        public int Count { get; set; }
        public int TaraId { get; set; }
        public int TaraIncludedId { get; set; }
    }
}

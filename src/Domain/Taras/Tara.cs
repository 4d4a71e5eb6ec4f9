namespace CalriTia.Domain.Taras
{
    /// <summary>
    /// Weight is in kilograms; Prefix is the barcode prefix.
    /// </summary>
    public class Tara
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int TaraTypeId { get; set; }
        public int Prefix { get; set; }
        public double Weight { get; set; }
        public List<TaraInclude> TaraIncludes { get; set; } = new List<TaraInclude>();
    }
}

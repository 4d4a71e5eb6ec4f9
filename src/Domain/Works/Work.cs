namespace CalriTia.Domain.Works
{
    /// <summary>
    /// Posted whole by UpdateWorkAsync. UnitId is null for a work without a unit.
    /// </summary>
    public class Work
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int WorkTypeId { get; set; }
        public int? UnitId { get; set; }
        public bool CountFines { get; set; }
        public bool IsBarcodeScan { get; set; }
    }
}

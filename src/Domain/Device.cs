/*
 * One device of a DeviceCategory node; EnrollDt may be null.
 */
namespace CalriTia.Domain
{
    public class Device
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public DateTime? EnrollDt { get; set; }
    }
}

namespace CalriTia.Domain
{
    /// <summary>
    /// A node of the device tree: nested categories and the devices of this category.
    /// </summary>
    public class DeviceCategory
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public List<DeviceCategory> DeviceCategories { get; set; } = new List<DeviceCategory>();
        public List<Device> Devices { get; set; } = new List<Device>();
    }
}

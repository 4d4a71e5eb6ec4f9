namespace CalriTia.Domain
{
    /// <summary>
    /// What a device needs to enroll: the endpoint and its access key, shown as a QR code.
    /// </summary>
    public class DeviceQr
    {
        public string AccessKey { get; set; }
        public string EndpointUrl { get; set; }
    }
}

namespace CalriTia.Domain
{
    /// <summary>
    /// One company of GET /Companies; AadGroupID goes out as the X-CID header.
    /// </summary>
    public class Company
    {
        public string Name { get; set; }
        public string AadGroupID { get; set; }
    }
}

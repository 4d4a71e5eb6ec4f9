namespace CalriTia.Domain
{
    /// <summary>
    /// Error body of the REST API.
    /// </summary>
    public class ApiError
    {
        public int StatusCode { get; set; }
        public string Message { get; set; }
    }
}

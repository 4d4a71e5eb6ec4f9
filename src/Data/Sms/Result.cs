/*
 * Base outcome of a call to the SMS service. It parses the response body both as a JSON object and
 * as an array, keeps the HTTP success flag and status, and prefers the body's error_description
 * over the HTTP status text. The second constructor builds a result without a response, and
 * subclasses read their fields from JsonObj or JsonArr.
 */
using RestSharp;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace CalriTia.Data.Sms
{
    public class Result
    {
        public Result(RestResponse response)
        {
            JsonObj = Utils.GetJobject(response.Content);
            JsonArr = Utils.GetJarray(response.Content);

            Success = response.IsSuccessful;
            StatusCode = response.StatusCode;
            StatusDescription = (JsonObj != null ? Utils.GetString(JsonObj, "error_description") : null) ?? response.StatusDescription;
        }

        public Result(bool isSuccessful, HttpStatusCode statusCode, string statusDescription)
        {
            ChangeStatus(isSuccessful, statusCode, statusDescription);
        }
        public JObject? JsonObj { get; protected set; }
        public JArray? JsonArr { get; protected set; }
        public bool Success { get; protected set; }
        public HttpStatusCode StatusCode { get; protected set; }
        public string StatusDescription { get; protected set; }

        /// <summary>
        /// Overwrites only the three status values; the parsed JSON stays as it was.
        /// </summary>
        public void ChangeStatus(bool isSuccessful, HttpStatusCode statusCode, string statusDescription)
        {
            Success = isSuccessful;
            StatusCode = statusCode;
            StatusDescription = statusDescription;
        }
    }
}

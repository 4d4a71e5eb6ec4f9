/*
 * Authentication result that holds the access token from the response, or a token supplied
 * directly.
 */
using RestSharp;
using System.Net;
using System.Text;

namespace CalriTia.Data.Sms
{
    public class ResultAuth : Result
    {
        #region CONSTRUCTORS

        public ResultAuth(RestResponse response) : base(response)
        {
            // The token is read only on success, so a failed call leaves AccessToken null.
            if (Success)
            {
                AccessToken = Utils.GetString(JsonObj, "access_token");
            }
        }

        /// <summary>
        /// Wraps an already known token as an OK result without making a request.
        /// </summary>
        public ResultAuth(string accessToken) : base(true, HttpStatusCode.OK, "OK")
        {
            AccessToken = accessToken;
        }

        #endregion

        #region PROPERTIES

        public string AccessToken { get; }

        #endregion

    }
}

/*
 * Result that holds a single mailing parsed from the response object.
 */
using RestSharp;
using System.Net;

namespace CalriTia.Data.Sms
{
    public class ResultLetter : Result
    {
        #region CONSTRUCTORS

        public ResultLetter(RestResponse response) : base(response)
        {
            // Mail stays null for a failed call, a body that is not an object, or a body that
            // Mailing.fromJson rejects.
            if (!Success)
            {
                return;
            }

            if (JsonObj == null)
            {
                return;
            }

            Mail = Mailing.fromJson(JsonObj);
        }

        public ResultLetter(bool isSuccessful, HttpStatusCode statusCode, string statusDescription) : base(isSuccessful, statusCode, statusDescription)
        {
        }

        #endregion

        #region PROPERTIES

        public Mailing? Mail { get; }

        #endregion

    }
}

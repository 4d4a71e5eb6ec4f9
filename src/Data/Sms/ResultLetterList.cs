/*
 * Result that turns a JSON array response into a list of mailings.
 */
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace CalriTia.Data.Sms
{
    public class ResultLetterList : Result
    {

        #region CONSTRUCTORS

        public ResultLetterList(RestResponse response) : base(response)
        {
            // A failed call leaves Mailings null; a successful one always gets a list, which is
            // empty when the body is not an array.
            if (!Success)
            {
                return;
            }

            Mailings = new List<Mailing>();

            if (JsonArr == null)
            {
                return;
            }

            // Each element is cast to JObject and parsed; elements that fromJson rejects are
            // skipped, so 3 elements with one missing its name give 2 mailings.
            foreach (JToken jsonToken in JsonArr)
            {
                Mailing? mailing = Mailing.fromJson((JObject)jsonToken);
                if (mailing != null)
                {
                    Mailings.Add(mailing);
                }
            }
        }

        public ResultLetterList(bool isSuccessful, HttpStatusCode statusCode, string statusDescription) : base(isSuccessful, statusCode, statusDescription)
        {
        }

        #endregion

        #region PROPERTIES

        public List<Mailing> Mailings { get; }

        #endregion
    }
}

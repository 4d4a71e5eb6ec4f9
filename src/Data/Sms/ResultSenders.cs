/*
 * Result that lists the sender entries returned by the service, read from data.senders in the
 * response object.
 */
using RestSharp;
using System.Collections.Generic;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace CalriTia.Data.Sms
{
    public class ResultSenders : Result
    {
        #region CONSTRUCTORS

        public ResultSenders(RestResponse response) : base(response)
        {

            // A failed call or a locally built result leaves Senders null. A successful one always
            // gets a list, which is empty when data.senders is missing or is not an array.
            if (!Success)
            {
                return;
            }

            Senders = new List<Sender>();

            JArray? arr = JsonObj?.SelectToken("data.senders") as JArray;
            if (arr == null)
            {
                return;
            }

            foreach (JToken token in arr)
            {
                // Each entry's id becomes Id and its value field becomes Name.
                Senders.Add(new Sender()
                {
                    Id = Utils.GetInt(token, "id"),
                    Name = Utils.GetString(token, "value"),
                });
            }
        }

        public ResultSenders(bool isSuccessful, HttpStatusCode statusCode, string statusDescription) : base(isSuccessful, statusCode, statusDescription)
        {
        }

        #endregion

        #region PROPERTIES

        public List<Sender>? Senders;

        #endregion

        #region STRUCTURES

        /// <summary>
        /// As a struct, each list item is a copy, so changing one taken from the list does not
        /// change the list; ToString gives, for example, [3] Alpha.
        /// </summary>
        public struct Sender
        {
            public int Id { get; set; }
            public string? Name { get; set; }

            public override string ToString() => $"[{Id}] {Name}";
        }

        #endregion

    }
}

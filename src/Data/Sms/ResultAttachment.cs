/*
 * Result of an attachment upload, which takes AttachmentId from the body's id field.
 */
using RestSharp;
using System.Net;

namespace CalriTia.Data.Sms
{
    public class ResultAttachment : Result
    {
        #region CONSTRUCTORS

        public ResultAttachment(RestResponse response) : base(response)
        {
            // The id is read whenever the body is an object, even for a failed call; otherwise
            // AttachmentId stays 0.
            if (JsonObj == null)
            {
                return;
            }

            AttachmentId = Utils.GetInt(JsonObj, "id");
        }

        public ResultAttachment(bool isSuccessful, HttpStatusCode statusCode, string statusDescription) : base(isSuccessful, statusCode, statusDescription)
        {
        }

        #endregion

        #region PROPERTIES

        public int AttachmentId { get; protected set; }

        #endregion

    }
}

/*
 * Result of saving a mailing, which reads MailingId from the body's id and lets callers set either
 * id afterwards.
 */
using RestSharp;
using System.Net;

namespace CalriTia.Data.Sms
{
    public class ResultSave : Result
    {
        #region CONSTRUCTORS

        public ResultSave(RestResponse response) : base(response)
        {
            // The id is read whenever the body is an object, regardless of Success.
            if (JsonObj == null)
            {
                return;
            }

            MailingId = Utils.GetInt(JsonObj, "id");
        }

        public ResultSave(bool isSuccessful, HttpStatusCode statusCode, string statusDescription) : base(isSuccessful, statusCode, statusDescription)
        {
        }

        #endregion

        #region PROPERTIES

        public int MailingId { get; protected set; }
        /// <summary>
        /// Set only through SetAttachment; both constructors leave it 0.
        /// </summary>
        public int AttachmentId { get; protected set; }

        #endregion

        public void SetMailing(int mailingId)
        {
            MailingId = mailingId;
        }

        public void SetAttachment(int attachmentId)
        {
            AttachmentId = attachmentId;
        }
    }
}

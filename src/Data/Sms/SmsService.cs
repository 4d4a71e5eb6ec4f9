using RestSharp;
using RestSharp.Authenticators.OAuth2;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace CalriTia.Data.Sms
{
    /// <summary>
    /// Client of the SMS gateway. The token is fetched with Conf.VodafoneUser and Conf.VodafoneKey
    /// when missing and kept until DropToken. Failures never throw: they come back as a result
    /// with Success false.
    /// </summary>
    public class SmsService : IDisposable
    {
        private const string BaseUrl = "https://sms-gateway.example/api/";

        private readonly App _app = App.Instance;
        private string? _token;

        #region CONSTRUCTORS

        public SmsService()
        {
            _app.Warn("SmsService()");
        }

        #endregion

        public void Dispose()
        {
            _app.Warn("~SmsService()");
        }

        public void DropToken()
        {
            _token = null;
        }

        /// <summary>
        /// The name and dates are sent as filters only when given.
        /// </summary>
        public async Task<ResultLetterList> GetMailingListAsync(string name, DateTime? dtFrom, DateTime? dtTo)
        {
            ResultAuth auth = await AuthAsync();
            if (!auth.Success)
            {
                return new ResultLetterList(false, auth.StatusCode, auth.StatusDescription);
            }

            RestRequest request = new RestRequest("mailings", Method.Get);
            if (!string.IsNullOrEmpty(name))
            {
                request.AddQueryParameter("name", name);
            }
            if (dtFrom != null)
            {
                request.AddQueryParameter("startDateFrom", dtFrom.Value.ToString("yyyy-MM-dd"));
            }
            if (dtTo != null)
            {
                request.AddQueryParameter("startDateTo", dtTo.Value.ToString("yyyy-MM-dd"));
            }

            return new ResultLetterList(await ExecuteAsync(request));
        }

        public async Task<ResultLetter> GetMailingInfoAsync(long mailingId)
        {
            ResultAuth auth = await AuthAsync();
            if (!auth.Success)
            {
                return new ResultLetter(false, auth.StatusCode, auth.StatusDescription);
            }

            RestRequest request = new RestRequest("mailings/{id}", Method.Get)
                .AddUrlSegment("id", mailingId);

            return new ResultLetter(await ExecuteAsync(request));
        }

        /// <summary>
        /// A mailingId or attachmentId other than 0 skips the step that made it, so a retry with
        /// the ids of a failed result goes on from where it stopped. Every result carries the ids
        /// reached so far. With no sender the id 0 is sent and the gateway's reply tells the error.
        /// </summary>
        public async Task<ResultSave> CreateMailingAsync(string name, string content, List<string> phones, DateTime? sendDate, int mailingId, int attachmentId)
        {
            ResultAuth auth = await AuthAsync();
            if (!auth.Success)
            {
                return WithIds(auth, mailingId, attachmentId);
            }

            if (mailingId == 0)
            {
                ResultSenders senders = new ResultSenders(await ExecuteAsync(new RestRequest("senders", Method.Get)));
                if (!senders.Success)
                {
                    return WithIds(senders, mailingId, attachmentId);
                }

                RestRequest request = new RestRequest("mailings", Method.Post)
                    .AddJsonBody(new
                    {
                        name,
                        data = new { cascade = new[] { new { senderId = senders.Senders.FirstOrDefault().Id, message = new { content } } } },
                    });
                ResultSave created = new ResultSave(await ExecuteAsync(request));
                if (!created.Success)
                {
                    return WithIds(created, mailingId, attachmentId);
                }
                mailingId = created.MailingId;
            }

            if (attachmentId == 0)
            {
                // One phone number a line.
                RestRequest request = new RestRequest("mailings/{id}/attachments", Method.Post)
                    .AddUrlSegment("id", mailingId)
                    .AddParameter("type", "recipients")
                    .AddFile("file", Encoding.UTF8.GetBytes(string.Join("\n", phones)), "recipients.csv", "text/csv");
                ResultAttachment attachment = new ResultAttachment(await ExecuteAsync(request));
                if (!attachment.Success)
                {
                    return WithIds(attachment, mailingId, attachmentId);
                }
                attachmentId = attachment.AttachmentId;
            }

            RestRequest start = new RestRequest("mailings/{id}/start", Method.Post)
                .AddUrlSegment("id", mailingId)
                .AddJsonBody(new { attachmentId, startDate = sendDate ?? DateTime.Now });

            return WithIds(new Result(await ExecuteAsync(start)), mailingId, attachmentId);
        }

        private static ResultSave WithIds(Result result, int mailingId, int attachmentId)
        {
            ResultSave save = new ResultSave(result.Success, result.StatusCode, result.StatusDescription);
            save.SetMailing(mailingId);
            save.SetAttachment(attachmentId);
            return save;
        }

        /// <summary>
        /// A kept token is wrapped as a successful result without a request. A failed request
        /// leaves the token missing, so the next call asks again.
        /// </summary>
        private async Task<ResultAuth> AuthAsync()
        {
            if (_token != null)
            {
                return new ResultAuth(_token);
            }

            RestRequest request = new RestRequest("oauth/token", Method.Post)
                .AddParameter("grant_type", "password")
                .AddParameter("username", _app.Conf.VodafoneUser)
                .AddParameter("password", _app.Conf.VodafoneKey);

            ResultAuth auth = new ResultAuth(await ExecuteAsync(request));
            _token = auth.AccessToken;
            return auth;
        }

        /// <summary>
        /// Transport errors do not throw: they come back in the response with IsSuccessful false.
        /// </summary>
        private async Task<RestResponse> ExecuteAsync(RestRequest request)
        {
            using RestClient client = new RestClient(BaseUrl);

            if (_token != null)
            {
                client.Authenticator = new OAuth2AuthorizationRequestHeaderAuthenticator(_token, "Bearer");
            }

            _app.Info($"SmsService->{request.Resource}");
            RestResponse response = await client.ExecuteAsync(request);
            if (!response.IsSuccessful)
            {
                _app.Error($"SmsService->[{response.StatusCode}] {response.ErrorMessage}");
                // With no HTTP exchange (unknown host, refused, timeout) only ErrorMessage tells why.
                if (string.IsNullOrEmpty(response.StatusDescription))
                {
                    response.StatusDescription = response.ErrorMessage;
                }
            }
            return response;
        }
    }
}

/*
 * Unit tests check how SMS service replies are parsed into result objects: mailings from nested
 * JSON, lists that drop broken entries, auth tokens, error descriptions, senders and saved ids.
 * Each test builds a completed RestResponse through Reply and asserts the parsed fields.
 */
using System.Net;
using CalriTia.Data.Sms;
using Newtonsoft.Json.Linq;
using RestSharp;
using Xunit;

namespace CalriTia.Tests;

public class SmsResultTests
{
    /// <summary>
    /// IsSuccessStatusCode follows the code being below 300, so 200 succeeds and 401 or 500 do not;
    /// StatusDescription is the enum name, such as "InternalServerError".
    /// </summary>
    private static RestResponse Reply(HttpStatusCode code, string content) => new()
    {
        StatusCode = code,
        ResponseStatus = ResponseStatus.Completed,
        IsSuccessStatusCode = (int)code < 300,
        StatusDescription = code.ToString(),
        Content = content
    };

    /// <summary>
    /// Content comes from the first cascade message, ReceiversCount from data.receiversCount and
    /// DeliveredCount from the first totals entry.
    /// </summary>
    private const string MailingJson = "{\"id\":12,\"stateKey\":\"running\",\"name\":\"Збір\",\"startDate\":\"2024-05-01T08:30:00\"," +
        "\"data\":{\"cascade\":[{\"message\":{\"content\":\"Текст\"}}],\"receiversCount\":40,\"totals\":[{\"deliveredTotalCountInReport\":38}]}}";

    [Fact]
    public void MailingFromJsonReadsNestedFields()
    {
        var mailing = Mailing.fromJson(JObject.Parse(MailingJson))!;

        Assert.Equal(12, mailing.Id);
        Assert.Equal("Збір", mailing.Name);
        Assert.Equal(new DateTime(2024, 5, 1, 8, 30, 0), mailing.DateStart);
        Assert.Equal("Текст", mailing.Content);
        Assert.Equal(40, mailing.ReceiversCount);
        Assert.Equal(38, mailing.DeliveredCount);
        // An object holding only an id must give null, not a partly filled mailing.
        Assert.Null(Mailing.fromJson(JObject.Parse("{\"id\":1}")));
    }

    [Fact]
    public void LetterListSkipsBrokenEntries()
    {
        // The second entry, {"id":3}, lacks the nested fields, so only the first mailing is kept
        // and the list still reports success.
        var list = new ResultLetterList(Reply(HttpStatusCode.OK, $"[{MailingJson},{{\"id\":3}}]"));

        Assert.True(list.Success);
        Assert.Single(list.Mailings);
    }

    [Fact]
    public void ErrorDescriptionOfTheServiceWinsOverHttpStatus()
    {
        // The 401 body carries error_description, which replaces the HTTP status text; the 500
        // HTML body has none, so the status name stays.
        var auth = new ResultAuth(Reply(HttpStatusCode.Unauthorized, "{\"error_description\":\"bad credentials\"}"));
        var plain = new ResultLetter(Reply(HttpStatusCode.InternalServerError, "<html/>"));

        Assert.False(auth.Success);
        Assert.Null(auth.AccessToken);
        Assert.Equal("bad credentials", auth.StatusDescription);
        Assert.Equal("InternalServerError", plain.StatusDescription);
    }

    [Fact]
    public void SendersAndSaveIdsAreParsed()
    {
        var senders = new ResultSenders(Reply(HttpStatusCode.OK, "{\"data\":{\"senders\":[{\"id\":4,\"value\":\"FARM\"}]}}"));
        var save = new ResultSave(Reply(HttpStatusCode.OK, "{\"id\":77}"));
        // The attachment id is set after construction, not read from the reply.
        save.SetAttachment(9);

        Assert.Equal(4, senders.Senders![0].Id);
        Assert.Equal("FARM", senders.Senders[0].Name);
        Assert.Equal(77, save.MailingId);
        Assert.Equal(9, save.AttachmentId);
        Assert.Equal("tok", new ResultAuth(Reply(HttpStatusCode.OK, "{\"access_token\":\"tok\"}")).AccessToken);
    }
}

namespace CalriTia.Data.Sms;

public class SmsService
{
    public void Dispose() => throw new NotImplementedException("#4");
    public void DropToken() => throw new NotImplementedException("#4");
    public Task<ResultLetter> GetMailingInfoAsync(long mailingId) => throw new NotImplementedException("#4");
    public Task<ResultLetterList> GetMailingListAsync(string name, DateTime? dtFrom, DateTime? dtTo) => throw new NotImplementedException("#4");
    public Task<ResultSave> CreateMailingAsync(string name, string content, List<string> phones, DateTime? sendDate, int mailingId, int attachmentId) => throw new NotImplementedException("#4");
}

/*
 * Unit tests for the data helpers, each building its input inline and asserting the exact values
 * it expects back. They cover turning a JSON record into a Worker, parsing and ordering
 * build-version strings, the string cipher, the JSON readers that fall back to null or zero, and
 * the text, number and date conversions. Only one test touches shared state, the current culture,
 * and it restores the previous culture in a finally block.
 */
using CalriTia.Data;
using CalriTia.Domain;
using System.Globalization;
using Newtonsoft.Json.Linq;
using Xunit;
using static CalriTia.Services.UpdaterService.BuildVersion;

namespace CalriTia.Tests;

public class DataTests
{
    [Fact]
    public void WorkerIsBuiltFromAGetworkersRecord()
    {
        // Values arrive in different JSON kinds here: id as a string, and the flags as a number, a
        // JSON boolean and the string "0". The assertions expect each to become the matching int
        // or bool.
        var record = JObject.Parse("{\"id\":\"42\",\"inn\":\"1234567890\",\"lastname\":\"Шевченко\",\"name\":\"Тарас\",\"parentname\":\"Григорович\"," +
            "\"birthday\":\"09.03.1990\",\"addr_state\":\"Київська\",\"addr_settlement\":\"Бровари\",\"addr_street\":\"Садова\",\"addr_house\":\"5\"," +
            "\"phone\":\"380501234567\",\"card\":\"117\",\"is_sms\":1,\"pay_by_card\":true,\"in_black_list\":\"0\",\"extra\":\"kept\"}");

        var worker = new Worker(record);

        Assert.Equal(42, worker.Id);
        Assert.Equal("Шевченко Тарас Григорович", worker.Fio);
        Assert.Equal("Київська, Бровари, Садова, 5", worker.Address);
        // The birthday text is day.month.year, so 09.03.1990 must read as 9 March.
        Assert.Equal(new DateTime(1990, 3, 9), worker.Birthday);
        Assert.True(worker.IsSms);
        Assert.True(worker.IsPayByCard);
        Assert.False(worker.InBlackList);
        Assert.True(worker.IsActual);
        // A key the Worker does not map is still expected in Dict, and an empty record is expected
        // to give an empty Settlement rather than null.
        Assert.Equal("kept", worker.Dict["extra"]);
        Assert.Equal(string.Empty, new Worker(new JObject()).Settlement);
    }

    [Fact]
    public void BuildVersionParsesAndOrdersByDateThenRevision()
    {
        // The middle part is day then month: 0512 with 2023 gives 5 December 2023, and the
        // trailing CRLF must be ignored.
        var v = FromString("7.0512.2023\r\n");

        Assert.Equal(7, v.BuildRevision);
        Assert.Equal(new DateTime(2023, 12, 5), v.BuildDate);
        Assert.True(FromString("8.0512.2023") > v);
        // Date outranks revision: 6 December with revision 1 is newer than 5 December with
        // revision 9, and an equal version is not greater.
        Assert.True(FromString("1.0612.2023") > FromString("9.0512.2023"));
        Assert.False(v > FromString("7.0512.2023"));
        Assert.ThrowsAny<Exception>(() => FromString("-"));
        // The assertion requires the assembly's own FileVersion string to be accepted by the same
        // parser.
        Assert.NotNull(FromString(System.Diagnostics.FileVersionInfo.GetVersionInfo(typeof(Utils).Assembly.Location).FileVersion));
    }

    [Fact]
    public void StringCipherRoundTripsAndToleratesEmpty()
    {
        // Decrypting with the wrong password is expected to throw rather than give garbled text. A
        // null input decrypts to an empty string, and an empty plaintext comes back as an empty
        // string.
        var secret = StringCipher.Encrypt("ключ-123", "pass");

        Assert.NotEqual("ключ-123", secret);
        Assert.Equal("ключ-123", StringCipher.Decrypt(secret, "pass"));
        Assert.Equal(string.Empty, StringCipher.Decrypt(null, "pass"));
        Assert.Equal(string.Empty, StringCipher.Encrypt("", "pass"));
        Assert.ThrowsAny<Exception>(() => StringCipher.Decrypt(secret, "other"));
    }

    [Fact]
    public void JsonReadersGiveNullOrZeroForMissingValues()
    {
        // The test expects "1,5" to read as 1.5. Values of the wrong kind give 0 or null instead
        // of throwing, and so do a null object and text that is not valid JSON.
        var json = JObject.Parse("{\"s\":\"x\",\"n\":null,\"i\":\"12\",\"f\":\"1,5\",\"a\":[1],\"o\":{}}");

        Assert.Equal("x", Utils.GetString(json, "s"));
        Assert.Null(Utils.GetString(json, "n"));
        Assert.Null(Utils.GetString(json, "missing"));
        Assert.Equal(12, Utils.GetInt(json, "i"));
        Assert.Equal(0, Utils.GetInt(json, "s"));
        Assert.Equal(1.5f, Utils.GetFloat(json, "f"));
        Assert.Single(Utils.GetArray(json, "a")!);
        Assert.Null(Utils.GetArray(json, "o"));
        Assert.NotNull(Utils.GetObject(json, "o"));
        Assert.Null(Utils.GetObject(null, "o"));
        Assert.Null(Utils.GetJobject("[1]"));
        Assert.NotNull(Utils.GetJarray("[1]"));
        Assert.Null(Utils.GetJarray("oops"));
    }

    [Fact]
    public void ConversionsAndTextRules()
    {
        // ToInt drops the fraction, so 3.7 gives 3. A date that cannot exist, such as month 31,
        // gives null rather than an exception.
        Assert.Equal(3, Utils.ToInt("3.7"));
        Assert.Equal(0, Utils.ToInt("abc"));
        Assert.Equal(2.25, Utils.ToDouble("2,25"));
        Assert.Equal(new DateTime(2024, 1, 31), Utils.ToDate("31.01.2024"));
        Assert.Equal(new DateTime(2024, 1, 31), Utils.ToDate("2024-01-31"));
        Assert.Null(Utils.ToDate("31/31/2024"));
        // The previous culture is kept so the finally block can put it back even if the assertion
        // fails.
        var culture = CultureInfo.CurrentCulture;
        try
        {
            // A /hr/getdayswork date-time becomes a Date token whose text follows the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("uk-UA");
            // ToDate must read that culture-formatted text back as the same day.
            Assert.Equal(new DateTime(2024, 6, 5), Utils.ToDate(JArray.Parse("[\"2024-06-05T00:00:00\"]")[0].ToString()));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
        Assert.True(Utils.IsTextAllowed("0123"));
        Assert.False(Utils.IsTextAllowed("12a"));
        // Short keeps the first 3 characters and appends three dots.
        Assert.Equal("abc...", Utils.Short("abcdef", 3));
        Assert.Equal("jpg", Utils.GetFileExt("/tmp/scan.jpg"));
        Assert.Equal("passport2", Utils.GetPhotoNameByIndex(2));
        // GetPropValue follows an indexed path: Day[1] is the second element, 5, and an index past
        // the end gives null.
        Assert.Equal(5, Utils.GetPropValue(new { Day = new List<int?> { 1, 5 } }, "Day[1]"));
        Assert.Null(Utils.GetPropValue(new { Day = new List<int?>() }, "Day[4]"));
    }
}

/*
 * Two workers go through the CSV export and the XLS export. Each export writes a temporary file,
 * which the test reads back, deletes and compares cell by cell with the header resources and the
 * expected grid text. The first worker fills every column, including a street with a semicolon,
 * quotes and a newline. The second has only a name, so its other cells must come out empty.
 */
using System.Text;
using CalriTia.Domain;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using Xunit;
using R = CalriTia.Properties.Resources;

namespace CalriTia.Tests;

/// <summary>
/// The staff exports of the search screen, read back. Their failure path logs through App, which
/// needs WPF, so it is not run here.
/// </summary>
public class ExportTests
{
    private static readonly string[] Headers =
    {
        R.column_worker_statuses, R.column_worker_fullname, R.column_worker_address, R.column_worker_phone,
        R.column_worker_tin, R.column_worker_card, R.column_worker_payment_card, R.column_worker_all_data
    };

    private static List<Worker> Workers()
    {
        // IsFull and pay_by_card each show as the yes text, and is_checked with in_black_list give
        // the two status marks of the first column.
        var first = new Worker(JObject.Parse("{\"id\":1,\"inn\":\"1234567890\",\"lastname\":\"Шевченко\",\"name\":\"Тарас\"," +
            "\"addr_settlement\":\"Бровари\",\"addr_street\":\"Садова; \\\"Б\\\"\\nкорп. 2\",\"phone\":\"380501234567\",\"card\":\"117\"," +
            "\"pay_by_card\":true,\"is_checked\":1,\"in_black_list\":1}")) { IsFull = true };
        var second = new Worker(JObject.Parse("{\"id\":2,\"lastname\":\"Коваль\",\"name\":\"Ірина\"}"));
        return new List<Worker> { first, second };
    }

    [Fact]
    public void CsvHasTheGridColumnsQuotesAndAUtf8Bom()
    {
        var path = Path.GetTempFileName();

        Assert.True(Utils.ExportCsv(Workers(), path));

        var bytes = File.ReadAllBytes(path);
        File.Delete(path);
        // The CSV must start with a UTF-8 byte order mark, which is skipped before the text is
        // compared.
        Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, bytes.Take(3));
        // The street field holds a semicolon, so it is quoted with its inner quotes doubled and
        // its newline kept. Every line, the last included, ends with Environment.NewLine.
        var expected = string.Join(Environment.NewLine,
            string.Join(";", Headers),
            $"✓ ⚑;Шевченко Тарас;\"Бровари, Садова; \"\"Б\"\"\nкорп. 2\";380501234567;1234567890;117;{R.text_yes};{R.text_yes}",
            ";Коваль Ірина;;;;;;") + Environment.NewLine;
        Assert.Equal(expected, Encoding.UTF8.GetString(bytes, 3, bytes.Length - 3));
        Assert.DoesNotContain(Headers, string.IsNullOrEmpty);
    }

    [Fact]
    public void XlsHasOneColumnPerGridField()
    {
        var path = Path.GetTempFileName();

        Assert.True(Utils.ExportExcel(Workers(), path));

        using var book = new HSSFWorkbook(File.OpenRead(path));
        File.Delete(path);
        var sheet = book.GetSheetAt(0);
        // LastRowNum is zero-based, so 2 means the header and two data rows. The cells hold the
        // raw text with no quoting.
        Assert.Equal(2, sheet.LastRowNum);
        Assert.Equal(Headers, sheet.GetRow(0).Cells.Select(c => c.StringCellValue));
        Assert.Equal(new[] { "✓ ⚑", "Шевченко Тарас", "Бровари, Садова; \"Б\"\nкорп. 2", "380501234567", "1234567890", "117", R.text_yes, R.text_yes },
            sheet.GetRow(1).Cells.Select(c => c.StringCellValue));
        Assert.Equal("Коваль Ірина", sheet.GetRow(2).GetCell(1).StringCellValue);
    }
}

/*
 * Unit tests pin two behaviours: how a legacy reply body maps to a NetworkStatus, and how a
 * RestSharp response becomes a success or an API error in ResponseData.
 */
using System.Net;
using CalriTia.Data.Net;
using RestSharp;
using Xunit;

namespace CalriTia.Tests;

public class NetworkTests
{
    /// <summary>
    /// A string "1" means Success, a numeric 0 gives Error0 and "S006" gives Error006; an unknown
    /// code, a missing result field or a non-JSON body all fall back to Error.
    /// </summary>
    [Theory]
    [InlineData("{\"result\":\"1\"}", NetworkStatus.Success)]
    [InlineData("{\"result\":0}", NetworkStatus.Error0)]
    [InlineData("{\"result\":\"S006\"}", NetworkStatus.Error006)]
    [InlineData("{\"result\":\"7\"}", NetworkStatus.Error)]
    [InlineData("{\"data\":[]}", NetworkStatus.Error)]
    [InlineData("not json", NetworkStatus.Error)]
    public void LegacyReplyStatusComesFromResultField(string body, NetworkStatus expected)
    {
        var result = new NetworkResult(null, body);

        Assert.Equal(expected, result.Status);
        Assert.Equal(expected == NetworkStatus.Success, result.Success);
        // Json must be set even when the body is not JSON.
        Assert.NotNull(result.Json);
    }

    [Fact]
    public void ResponseDataReadsApiErrorFromTheBody()
    {
        var failed = new RestResponse
        {
            StatusCode = HttpStatusCode.BadRequest,
            ResponseStatus = ResponseStatus.Completed,
            Content = "{\"StatusCode\":100,\"Message\":\"duplicate\"}"
        };
        var ok = new RestResponse { StatusCode = HttpStatusCode.OK, ResponseStatus = ResponseStatus.Completed, IsSuccessStatusCode = true, Content = "[]" };

        // The 400 body holds an API error object, and its StatusCode 100 and Message are read into
        // Error.
        var error = new ResponseData<object>(failed, null, null);

        Assert.False(error.IsSuccessful);
        Assert.Equal(100, error.Error!.StatusCode);
        Assert.Equal("duplicate", error.Error.Message);
        Assert.True(new ResponseData<object>(ok, null, null).IsSuccessful);
        // A passed-in exception makes an otherwise successful 200 reply fail.
        Assert.False(new ResponseData<object>(ok, new FormatException(), null).IsSuccessful);
        // Plain-text content must yield a null Error rather than throw.
        Assert.Null(new ResponseData<object>(new RestResponse { Content = "plain text" }, null, null).Error);
    }
}

/*
 * Holds the outcome of Network.Request: the status, raw body and parsed JSON, plus bytes and a
 * file name for downloads. Each constructor sets the status in its own way, and Success is true
 * exactly when the status is Success.
 */
using Newtonsoft.Json.Linq;

#pragma warning disable CS4014

namespace CalriTia.Data.Net;

public class NetworkResult
{
    public readonly byte[]? Bytes;
    public readonly string? Data;
    public readonly string? FileName;
    public readonly JObject Json;
    public readonly NetworkRequest Request;
    public readonly NetworkStatus Status;
    public readonly bool Success;

    /// <summary>
    /// This constructor is used for failures. The status comes from the caller, and the body is
    /// parsed when it is a JSON object; otherwise Json is an empty object, so Json is never null.
    /// </summary>
    public NetworkResult(NetworkRequest request, NetworkStatus status, string? data)
    {
        Request = request;
        Data = data;

        try
        {
            Json = Newtonsoft.Json.Linq.JObject.Parse(Data!);
        }
        catch
        {
            Json = new JObject();
        }

        Status = status;
        Success = Status == NetworkStatus.Success;
    }

    public NetworkResult(NetworkRequest request, string? fileName, byte[]? bytes)
    {
        Request = request;
        Data = string.Empty;
        Json = new JObject();
        Status = NetworkStatus.Success;
        FileName = fileName;
        Bytes = bytes;
        Success = true;
    }

    /// <summary>
    /// For a successful HTTP answer, the status comes from the body's result field: "1" gives
    /// Success, "0" gives Error0, "S006" gives Error006, and anything else gives Error. A body that
    /// is not a JSON object, or that lacks result, also gives Error.
    /// </summary>
    public NetworkResult(NetworkRequest request, string? body)
    {
        Request = request;
        Data = body;

        try
        {
            Json = Newtonsoft.Json.Linq.JObject.Parse(Data!);

            var result = Json["result"]!.Value<string>()!;
            if (result.Equals("1"))
            {
                Status = NetworkStatus.Success;
            }
            else if (result.Equals("0"))
            {
                Status = NetworkStatus.Error0;
            }
            else if (result.Equals("S006"))
            {
                Status = NetworkStatus.Error006;
            }
            else
            {
                Status = NetworkStatus.Error;
            }
        }
        catch
        {
            Json = new JObject();
            Status = NetworkStatus.Error;
        }

        Success = Status == NetworkStatus.Success;
    }

    public override string ToString()
    {
        return $"[{Status}] {Utils.Short(Data, 50)}";
    }
}

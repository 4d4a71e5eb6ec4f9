/*
 * Describes one call for Network.Request: its URL, whether it is a GET or a POST, the content
 * type, an optional body or file, and a request id. Instances come from the three Build methods,
 * and AddParameter then appends query parameters to Url in place.
 */
using System.Linq;

#pragma warning disable CS4014

namespace CalriTia.Data.Net;

public class NetworkRequest
{
    public readonly string? Body;
    public readonly string ContentType;
    public readonly string? FilePath;
    public readonly string? FileName;
    public readonly bool IsGet;
    public readonly int RequestId;

    private int _parameterCount;
    public string? Url;

    private NetworkRequest(
        string? url,
        int requestId,
        bool isGet,
        string? contentType,
        string? body,
        string? filePath,
        string? fileName
    )
    {
        Url = url;
        // An id of -1 means none was given, so the next id is taken from the shared Network
        // counter.
        RequestId = requestId == -1 ? App.Instance.Net.NextRequestId : requestId;
        IsGet = isGet;
        ContentType = contentType ?? "application/json";
        Body = body;
        // The constructor counts the '?' and '&' characters already in the URL so that
        // AddParameter picks the right separator. For "list?a=1" the count is 1, so the next
        // parameter starts with '&'.
        _parameterCount = url!.Count(o => o == '?') + url!.Count(o => o == '&');

        FilePath = filePath;
        FileName = fileName;
    }

    public static NetworkRequest BuildGet(string? url, int requestId = -1)
    {
        return new NetworkRequest(url, requestId, true, "application/json", null, null, null);
    }

    public static NetworkRequest BuildPost(string? url, string? body = null, int requestId = -1)
    {
        return new NetworkRequest(url, requestId, false, "application/json", body, null, null);
    }

    public static NetworkRequest BuildPostFile(string url, string filePath, string fileName, int requestId = -1)
    {
        return new NetworkRequest(url, requestId, false, "multipart/form-data", null, filePath, fileName);
    }

    public NetworkRequest AddParameter(string name, string value)
    {
        // Values are URL-encoded, so '&', '=', ' ' or '#' in a value stays inside that value; a
        // null value (e.g. a missing file version) is sent empty, as before.
        Url += (_parameterCount == 0 ? "?" : "&") + name + "=" + Uri.EscapeDataString(value ?? string.Empty);
        _parameterCount++;
        return this;
    }

    public override string ToString()
    {
        // Produces "[7] url" for a GET and "[7 POST] url" otherwise, file uploads included.
        return $"[{RequestId}{(IsGet ? "]" : " POST]")} {Url}";
    }
}

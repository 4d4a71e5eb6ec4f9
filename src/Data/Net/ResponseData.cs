/*
 * Carries the outcome of one typed request: the raw response, any send or parse exception, and the
 * deserialized data.
 */
using System;
using CalriTia.Domain;
using Newtonsoft.Json;
using RestSharp;

namespace CalriTia.Data.Net;

public class ResponseData <T>
{
    public readonly T? Data;

    public ResponseData(RestResponse? response, Exception? exception, T? data)
    {
        NetworkResponse = response;
        ParseException = exception;
        Data = data;
    }

    /// <summary>
    /// This is true only when a response exists, its HTTP status is successful and no exception was
    /// recorded.
    /// </summary>
    public bool IsSuccessful => NetworkResponse is { IsSuccessful: true } && ParseException == null;
    public RestResponse? NetworkResponse { get; }
    public Exception? ParseException { get; }

    public ApiError? Error
    {
        get
        {
            try
            {
                // Tries to read the body as an ApiError. A missing response, no content or a body
                // that does not parse yields null instead of throwing.
                return NetworkResponse!.Content == null
                    ? null
                    : JsonConvert.DeserializeObject<ApiError>(NetworkResponse.Content);
            }
            catch
            {
                return null;
            }
        }
    }

    public string? ErrorText => NetworkResponse?.Content;
}

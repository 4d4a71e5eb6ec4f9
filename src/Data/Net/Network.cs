/*
 * Sends HTTP requests to the backend in two ways. Request takes a NetworkRequest, appends version,
 * request id and token to its URL, sends it as a GET or a POST (optionally a file upload) and maps
 * the outcome into a NetworkResult with a NetworkStatus. The typed endpoint methods each build a
 * RestRequest and hand it to ExecuteRequest. ExecuteRequest refreshes the token when asked, builds
 * a client with CreateRestClient and returns a ResponseData holding the response, any exception
 * and the deserialized body. CurrentCompany is read on every client build to set the company
 * header, and UpdateCompanies keeps Companies in step with the server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using CalriTia.Domain;
using CalriTia.Domain.Fields;
using CalriTia.Domain.Plants;
using CalriTia.Domain.Taras;
using CalriTia.Domain.Works;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Authenticators;
using RestSharp.Authenticators.OAuth2;

#pragma warning disable CS4014

namespace CalriTia.Data.Net;

public class Network : IDisposable
{
    /// <summary>
    /// The shared application object supplies the version, configuration, token provider and
    /// logging used by every request here.
    /// </summary>
    private readonly App _app = App.Instance;
    private int _requestId = 1;
    /// <summary>
    /// UpdateCompanies replaces this with the server's list on success and empties it on failure.
    /// </summary>
    public List<Company> Companies { get; private set; } = new List<Company>();

    public Network()
    {
        _app.Warn("Network()");
    }

    public int NextRequestId
    {
        get
        {
            // The counter is incremented before it is read, so starting from 1 the first call
            // returns 2, then 3. NetworkRequest draws from here when it is built with the default
            // id of -1.
            _requestId++;
            return _requestId;
        }
    }

    /// <summary>
    /// CreateRestClient reads this for every typed request. When it is set, its AadGroupID goes out
    /// as the X-CID header; when it is null, no such header is sent.
    /// </summary>
    public Company? CurrentCompany { get; set; }

    public void Dispose()
    {
        _app.Warn("~Network()");
    }

    /// <summary>
    /// This method mutates networkRequest: the version, reqid and token parameters are appended to
    /// its URL, so sending the same object twice appends them again. Each call makes and disposes
    /// its own RestClient, and every failure path returns a NetworkResult instead of throwing.
    /// </summary>
    public async Task<NetworkResult> Request(NetworkRequest networkRequest)
    {
        // A POST with a FilePath is an upload; a GET with a FilePath is still a plain GET and the
        // path is ignored.
        var isFileUpload = networkRequest is { IsGet: false, FilePath: not null };

        networkRequest.AddParameter("version", _app.Version);
        networkRequest.AddParameter("reqid", networkRequest.RequestId.ToString());

        // Here the token travels as a query parameter, while the typed calls send it as a Bearer
        // header. With no token, the parameter is left out.
        if (_app.Msal.AccessToken != null)
        {
            networkRequest.AddParameter(
                "token",
                _app.Msal.AccessToken
            );
        }

        NetworkResult result;

        // ThrowOnAnyError is off, so a failed HTTP status or transport error comes back in the
        // response and is mapped to its status below.
        RestClientOptions restClientOptions = new()
        {
            ThrowOnAnyError = false,
            MaxTimeout = _app.Conf.NetworkTimeout * 1000,
        };

        using var client = new RestClient(restClientOptions);
        // This sets the protocol on the process-wide ServicePointManager, so it affects every
        // later connection in the process, not only this client.
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

        var request = new RestRequest(
            networkRequest.Url,
            networkRequest.IsGet ? Method.Get : Method.Post
        );

        if (!networkRequest.IsGet)
        {
            if (isFileUpload)
            {
                try
                {
                    request.AddFile(
                        "file",
                        await File.ReadAllBytesAsync(networkRequest.FilePath!),
                        networkRequest.FileName!
                    );
                }
                catch (Exception e)
                {
                    // A failed file read is logged and fails the request, which is not sent.
                    _app.Error("Network->Request: ", e.Message);
                    return new NetworkResult(networkRequest, NetworkStatus.Error, null);
                }
            }
            else if (networkRequest.Body != null)
            {
                // Without a file, a non-null Body is sent as the raw request body. A POST with a
                // null body goes out empty.
                request.AddParameter(
                    "application/x-www-form-urlencoded",
                    networkRequest.Body,
                    ParameterType.RequestBody
                );
            }
        }

        request.RequestFormat = DataFormat.Json;

        // Uploads get no explicit Content-type, so RestSharp writes the multipart header with its
        // boundary. Other requests use the ContentType from NetworkRequest, which is JSON unless
        // it was built otherwise.
        if (!isFileUpload)
        {
            request.AddHeader("Content-type", networkRequest.ContentType);
        }

        // Only the part before '?' is logged, which keeps the appended version, reqid and token
        // out of the log.
        _app.Info($"Network->{networkRequest.Url?.Split('?')[0]}");

        var cancelTokenSource = new CancellationTokenSource();
        RestResponse response;

        // An exception from the send is caught and returned as NetworkStatus.Error with no body.
        try
        {
            response = await client.ExecuteAsync(request, cancelTokenSource.Token);
        }
        catch (Exception e)
        {
            _app.Error($"Network->{e.Message}");
            return new NetworkResult(networkRequest, NetworkStatus.Error, null);
        }

        if (response.IsSuccessful)
        {
            // Only an exact application/octet-stream content type is treated as a download,
            // returning raw bytes and a file name taken from the headers. Every other successful
            // body is parsed as JSON, and its result field decides the status.
            if (response.ContentType?.Equals("application/octet-stream") ?? false)
            {
                var fileName = Utils.GetFileNameFromHeaders(response.ContentHeaders);
                result = new NetworkResult(networkRequest, fileName, response.RawBytes);
            }
            else
            {
                result = new NetworkResult(networkRequest, response.Content);
            }
        }
        else
        {
            var status = NetworkStatus.Error;
            // Completed means the server answered, so its HTTP status picks the category: 404
            // gives Error404, 408 and 504 give Timeout, 500 and 503 give Error500, and any other
            // unsuccessful code gives Error400.
            if (response is { ResponseStatus: ResponseStatus.Completed })
            {
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    status = NetworkStatus.Error404;
                }
                else if (response.StatusCode == HttpStatusCode.RequestTimeout)
                {
                    status = NetworkStatus.Timeout;
                }
                else if (response.StatusCode == HttpStatusCode.GatewayTimeout)
                {
                    status = NetworkStatus.Timeout;
                }
                else if (response.StatusCode == HttpStatusCode.InternalServerError)
                {
                    status = NetworkStatus.Error500;
                }
                else if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
                {
                    status = NetworkStatus.Error500;
                }
                else
                {
                    status = NetworkStatus.Error400;
                }
            }
            else if (response.ResponseStatus == ResponseStatus.Aborted)
            {
                status = NetworkStatus.Canceled;
            }
            else if (response.ResponseStatus == ResponseStatus.TimedOut)
            {
                status = NetworkStatus.Timeout;
            }

            _app.Error($"Network->[{response.StatusCode}] {response.ErrorMessage}");
            // The error body is still passed on, so callers can read a JSON error from the
            // result's Json.
            result = new NetworkResult(networkRequest, status, response.Content);
        }

        return result;
    }

    /// <summary>
    /// A new client is built for each typed call, so the current token and CurrentCompany are
    /// picked up every time. Paths in the typed methods are relative to the configured NetworkUrl.
    /// NetworkTimeout is in seconds, so a value of 30 becomes 30000 ms.
    /// </summary>
    private RestClient CreateRestClient()
    {
        var restClientOptions = new RestClientOptions(new Uri(_app.Conf.NetworkUrl))
        {
            ThrowOnAnyError = false,
            MaxTimeout = _app.Conf.NetworkTimeout * 1000
        };

        var client = new RestClient(restClientOptions);

        // With no token, the client sends requests without an Authorization header.
        if (_app.Msal.AccessToken != null)
        {
            client.Authenticator = new OAuth2AuthorizationRequestHeaderAuthenticator(
                _app.Msal.AccessToken,
                "Bearer"
            );
        }

        if (CurrentCompany != null)
        {
            client.AddDefaultHeader("X-CID", CurrentCompany.AadGroupID);
        }

        return client;
    }

    public async Task<ResponseData<Device?>> AddDevice(DeviceCategory category, string deviceName)
    {
        var request = new RestRequest("/Devices", Method.Post)
            .AddQueryParameter("categoryId", category.Id)
            .AddQueryParameter("name", deviceName);

        return await ExecuteRequest<Device?>(request);
    }

    public async Task<ResponseData<DeviceCategory?>> AddCategory(DeviceCategory deviceCategory, string categoryName)
    {
        var request = new RestRequest("/Devices/category", Method.Post)
            .AddQueryParameter("categoryId", deviceCategory.Id)
            .AddQueryParameter("name", categoryName);

        return await ExecuteRequest<DeviceCategory?>(request);
    }

    public async Task<ResponseData<bool>> DeleteDeviceCategory(DeviceCategory deviceCategory)
    {
        var request = new RestRequest($"/Devices/category/{deviceCategory.Id}", Method.Delete);
        return await ExecuteRequest<bool>(request);
    }

    public async Task<ResponseData<bool>> DeleteDevice(Device device)
    {
        var request = new RestRequest($"/Devices/{device.Id}", Method.Delete);
        return await ExecuteRequest<bool>(request);
    }

    public async Task<ResponseData<List<DeviceCategory>?>> GetDeviceList()
    {
        var request = new RestRequest("/Devices", Method.Get);
        return await ExecuteRequest<List<DeviceCategory>?>(request);
    }

    public async Task<ResponseData<DeviceQr?>> GetDeviceQr(Device device)
    {
        var request = new RestRequest($"/Devices/{device.Id}/qr", Method.Get);
        return await ExecuteRequest<DeviceQr?>(request);
    }

    /// <summary>
    /// This is called with withMsal false, so the token is not refreshed first and the current one,
    /// if any, is used as is.
    /// </summary>
    public async Task<ResponseData<List<Company>?>> GetCompanies()
    {
        var request = new RestRequest("/Companies", Method.Get);
        return await ExecuteRequest<List<Company>?>(request, false);
    }

    /// <summary>
    /// The work runs on the thread pool, and the result comes back in one of three shapes. A send
    /// exception gives a null response together with the exception. An unsuccessful status gives
    /// the response with no exception and default data. A successful response gives the
    /// deserialized body, or the response plus the parse exception when the JSON does not fit T.
    /// </summary>
    private async Task<ResponseData<T?>> ExecuteRequest<T>(RestRequest request, bool withMsal = true)
    {
        return await Task.Run(async () =>
        {
            if (withMsal)
            {
                // The token check has to finish before CreateRestClient runs, because
                // CreateRestClient reads the token once when it builds the Authorization header.
                await _app.Msal.MsalCheck();   
            }

            using var client = CreateRestClient();
            RestResponse response;
            try
            {
                response = await client.ExecuteAsync(request);
            }
            catch (Exception e)
            {
                return new ResponseData<T?>(null, e, default);
            }

            if (!response.IsSuccessful)
            {
                return new ResponseData<T?>(response, null, default);
            }

            try
            {
                return new ResponseData<T?>(
                    response,
                    null,
                    JsonConvert.DeserializeObject<T>(response.Content ?? string.Empty)
                );
            }
            catch (Exception e)
            {
                return new ResponseData<T?>(response, e, default);
            }
        });
    }

    /// <summary>
    /// On failure, the existing list is cleared in place rather than replaced, so any code holding
    /// the old list sees it empty.
    /// </summary>
    public async Task<ResponseData<List<Company>?>> UpdateCompanies()
    {
        var companiesResponse = await GetCompanies();
        if (companiesResponse.IsSuccessful)
        {
            Companies = companiesResponse.Data!;
            return companiesResponse;
        }

        Companies.Clear();
        return companiesResponse;
    }

    public async Task<ResponseData<List<PlantCategory>?>> GetPlants()
    {
        var request = new RestRequest("/Plants", Method.Get);
        // Like GetCompanies, this skips the token check.
        return await ExecuteRequest<List<PlantCategory>?>(request, false);
    }

    public async Task<ResponseData<PlantSort?>> AddSortAsync(PlantType type, string sortName)
    {
        var request = new RestRequest("/Plants/sort", Method.Post);
        request.AddQueryParameter("PlantTypeId", type.Id);
        request.AddQueryParameter("Name", sortName);
        return await ExecuteRequest<PlantSort?>(request);
    }

    public async Task<ResponseData<PlantType?>> AddTypeAsync(string newName)
    {
        var request = new RestRequest("/Plants/type", Method.Post);
        request.AddQueryParameter("newTypeName", newName);
        return await ExecuteRequest<PlantType?>(request);
    }

    internal async Task<ResponseData<bool>> DeleteSortAsync(PlantSort sort)
    {
        var request = new RestRequest($"/Plants/sort/{sort.Id}", Method.Delete);
        return await ExecuteRequest<bool>(request);
    }

    internal async Task<ResponseData<bool>> DeleteTypeAsync(PlantType type)
    {
        var request = new RestRequest($"/Plants/type/{type.Id}", Method.Delete);
        return await ExecuteRequest<bool>(request);
    }

    public async Task<ResponseData<List<WorkCategory>?>> GetWorks()
    {
        var request = new RestRequest("/Works", Method.Get);
        return await ExecuteRequest<List<WorkCategory>?>(request);
    }

    public async Task<ResponseData<Work?>> AddWorkAsync(WorkType type, string workName)
    {
        var request = new RestRequest("/Works", Method.Post);
        request.AddQueryParameter("WorkTypeId", type.Id);
        request.AddQueryParameter("Name", workName);
        return await ExecuteRequest<Work?>(request);
    }

    public async Task<ResponseData<string>> DeleteWorkAsync(Work selectedWork)
    {
        var request = new RestRequest("/Works", Method.Delete);
        request.AddQueryParameter("workId", selectedWork.Id);
        return await ExecuteRequest<string>(request);
    }

    public async Task<ResponseData<Work?>> UpdateWorkAsync(Work work)
    {
        var request = new RestRequest("/Works", Method.Put);
        // The whole Work object is serialized as the JSON body, while the add calls send query
        // parameters.
        request.AddJsonBody(work);
        return await ExecuteRequest<Work?>(request);
    }

    public async Task<ResponseData<List<Unit>?>> GetUnits()
    {
        var request = new RestRequest("/Units", Method.Get);
        return await ExecuteRequest<List<Unit>?>(request);
    }

    public async Task<ResponseData<List<Field>?>> GetFields()
    {
        var request = new RestRequest("/Fields", Method.Get);
        return await ExecuteRequest<List<Field>?>(request);
    }

    internal async Task<ResponseData<FieldRow?>> AddRowAsync(FieldPart part, string name)
    {
        // A new row is sent with Count 0 and PlantSortId 0; SaveRow is the call that sends real
        // values for both.
        var request = new RestRequest("/Fields/FieldRow", Method.Post)
            .AddQueryParameter("Name", name)
            .AddQueryParameter("Count", 0)
            .AddQueryParameter("FieldPartId", part.Id)
            .AddQueryParameter("PlantSortId", 0);
        return await ExecuteRequest<FieldRow?>(request);
    }

    internal async Task<ResponseData<FieldPart?>> AddPartAsync(Field field, string name)
    {
        var request = new RestRequest("/Fields/FieldPart", Method.Post)
            .AddQueryParameter("Name", name)
            .AddQueryParameter("FieldId", field.Id);

        return await ExecuteRequest<FieldPart?>(request);
    }

    internal async Task<ResponseData<Field?>> AddFieldAsync(string name)
    {
        var request = new RestRequest("/Fields", Method.Post)
            .AddQueryParameter("Name", name);
        return await ExecuteRequest<Field?>(request);
    }

    internal async Task<ResponseData<string>> DeleteRowAsync(int id)
    {
        var request = new RestRequest("/Fields/FieldRow", Method.Delete)
            .AddQueryParameter("id", id);
        return await ExecuteRequest<string>(request);
    }

    internal async Task<ResponseData<string>> DeletePartAsync(int id)
    {
        var request = new RestRequest("/Fields/FieldPart", Method.Delete)
            .AddQueryParameter("id", id);
        return await ExecuteRequest<string>(request);
    }

    internal async Task<ResponseData<string>> DeleteFieldAsync(int id)
    {
        var request = new RestRequest("/Fields", Method.Delete)
            .AddQueryParameter("id", id);
        return await ExecuteRequest<string>(request);
    }

    /// <summary>
    /// row.PlantSortId must be set: a null throws InvalidOperationException before any request is
    /// built. The part id is passed separately rather than read from the row.
    /// </summary>
    internal async Task<ResponseData<FieldRow?>> SaveRow(FieldRow row, int fieldPartId)
    {
        var request = new RestRequest("/Fields/FieldRow", Method.Put)
            .AddQueryParameter("Id", row.Id)
            .AddQueryParameter("Name", row.Name)
            .AddQueryParameter("Count", row.Count)
            .AddQueryParameter("FieldPartId", fieldPartId)
            .AddQueryParameter("PlantSortId", row.PlantSortId!.Value);
        return await ExecuteRequest<FieldRow?>(request);
    }

    public async Task<ResponseData<List<TaraCategory>?>> GetTaraCategory()
    {
        var request = new RestRequest("/Tara/Category", Method.Get);
        return await ExecuteRequest<List<TaraCategory>?>(request);
    }

    internal async Task<ResponseData<Tara?>> TaraAdd(Tara tara)
    {
        var request = new RestRequest("/Tara", Method.Post);
        // Only Name and TaraTypeId are taken from tara; Brutto and Netto are always sent as 0.
        request.AddJsonBody(new { Name = tara.Name, Brutto = 0, Netto = 0, TaraTypeId = tara.TaraTypeId });
        return await ExecuteRequest<Tara?>(request);
    }

    internal async Task<ResponseData<object?>> TaraDelete(ViewModels.Dictionary.TaraModels.TaraModel tara)
    {
        var request = new RestRequest("/Tara", Method.Delete);
        request.AddQueryParameter("taraId", tara.Id);
        return await ExecuteRequest<object?>(request);
    }

    internal async Task<ResponseData<Tara?>> TaraSave(Tara taraSource)
    {
        // This uses PATCH and sends the full object as JSON.
        var request = new RestRequest("/Tara", Method.Patch);
        request.AddJsonBody(taraSource);
        return await ExecuteRequest<Tara?>(request);
    }
}

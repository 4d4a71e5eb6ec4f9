using CalriTia.Properties;
using Microsoft.Identity.Client;
using Newtonsoft.Json;

namespace CalriTia.Data.Net;

/// <summary>
/// Microsoft sign-in for the API token: a public-client application whose token cache is kept in
/// a file through TokenCacheHelper, so a session survives a restart. No member throws; failures
/// are logged and give null.
/// </summary>
public class MsalClient
{
    private readonly App _app = App.Instance;
    private readonly IPublicClientApplication? _client;
    private readonly string[] _scopes = Array.Empty<string>();

    public MsalClient()
    {
        _app.Warn("MsalClient()");

        try
        {
            var settings = JsonConvert.DeserializeObject<MsalSettings>(Resources.MsalSettingsJson)!;
            _scopes = settings.Scopes;
            _client = PublicClientApplicationBuilder.Create(settings.ClientId)
                .WithAuthority(settings.Authority)
                .WithRedirectUri(settings.RedirectUri)
                .Build();
            TokenCacheHelper.EnableSerialization(_client.UserTokenCache);
            _app.Info("MsalClient->Authority: {0}", settings.Authority);
        }
        catch (Exception e)
        {
            // Without a client every member returns null, and the app stays at the sign-in view.
            _app.Error("MsalClient(): {0}", e.Message);
        }
    }

    /// <summary>
    /// The last successful sign-in or refresh; null when signed out.
    /// </summary>
    public AuthenticationResult? Session { get; private set; }

    public string? AccessToken => Session?.AccessToken;

    /// <summary>
    /// Silent sign-in with the first cached account. MSAL returns the cached token while it is
    /// valid and refreshes it otherwise. Null when there is no account or it needs the user again.
    /// </summary>
    public async Task<AuthenticationResult?> MsalCheck()
    {
        if (_client == null) return null;

        try
        {
            var account = (await _client.GetAccountsAsync()).FirstOrDefault();
            if (account == null)
            {
                Session = null;
                return null;
            }

            return Session = await _client.AcquireTokenSilent(_scopes, account).ExecuteAsync();
        }
        catch (MsalUiRequiredException e)
        {
            // The cached sign-in is no longer usable (expired, revoked, consent needed).
            _app.Error("MsalClient->MsalCheck(): {0}", e.Message);
            Session = null;
        }
        catch (Exception e)
        {
            // A network failure keeps the last session; the request that follows reports it.
            _app.Error("MsalClient->MsalCheck(): {0}", e.Message);
        }

        return null;
    }

    /// <summary>
    /// Interactive sign-in in the system browser, parented to the given window. Null when the user
    /// cancels or the sign-in fails.
    /// </summary>
    public async Task<AuthenticationResult?> SignIn(IntPtr parentWindow)
    {
        if (_client == null) return null;

        try
        {
            var account = (await _client.GetAccountsAsync()).FirstOrDefault();

            return Session = await _client.AcquireTokenInteractive(_scopes)
                .WithAccount(account)
                .WithPrompt(Prompt.SelectAccount)
                .WithParentActivityOrWindow(parentWindow)
                .WithUseEmbeddedWebView(false)
                .ExecuteAsync();
        }
        catch (Exception e)
        {
            _app.Error("MsalClient->SignIn(): {0}", e.Message);
            return null;
        }
    }

    /// <summary>
    /// Removes every account from the cache (and so from the cache file). The session is cleared
    /// even if a removal fails.
    /// </summary>
    public async Task SignOut()
    {
        Session = null;
        if (_client == null) return;

        try
        {
            foreach (var account in await _client.GetAccountsAsync())
            {
                await _client.RemoveAsync(account);
            }
        }
        catch (Exception e)
        {
            _app.Error("MsalClient->SignOut(): {0}", e.Message);
        }
    }
}

/// <summary>
/// The sign-in settings of the MsalSettingsJson resource.
/// </summary>
internal sealed class MsalSettings
{
    public string ClientId { get; set; }
    public string Authority { get; set; }
    public string[] Scopes { get; set; }
    public string RedirectUri { get; set; }
}

using Microsoft.Identity.Client;

namespace CalriTia.Data.Net;

public class MsalClient
{
    public string? AccessToken => throw new NotImplementedException("#3");
    public AuthenticationResult? Session => throw new NotImplementedException("#3");
    public Task<AuthenticationResult?> MsalCheck() => throw new NotImplementedException("#3");
    public Task<AuthenticationResult?> SignIn(IntPtr parentWindow) => throw new NotImplementedException("#3");
    public Task SignOut() => throw new NotImplementedException("#3");
}

using CalriTia.Data.Net;
using CalriTia.Properties;
using Xunit;

namespace CalriTia.Tests;

public class MsalSettingsTests
{
    [Fact]
    public void TheResourceParsesWithItsPlaceholderValues()
    {
        var s = MsalSettings.Parse(Resources.MsalSettingsJson);

        Assert.Equal("YOUR_CLIENT_ID", s.ClientId);
        Assert.Equal("https://login.microsoftonline.com/YOUR_TENANT_ID", s.Authority);
        Assert.Equal(new[] { "api://YOUR_API_CLIENT_ID/access_as_user" }, s.Scopes);
        Assert.Equal("http://localhost", s.RedirectUri);
    }

    [Fact]
    public void AuthorityFallsBackToTheTenantThenCommon()
    {
        var tenant = MsalSettings.Parse("{\"ClientId\":\"c\",\"Tenant\":\"t1\"}");
        var none = MsalSettings.Parse("{\"ClientId\":\"c\",\"Authority\":\" \",\"Scopes\":null}");

        Assert.Equal("https://login.microsoftonline.com/t1", tenant.Authority);
        Assert.Equal("https://login.microsoftonline.com/common", none.Authority);
        Assert.Empty(none.Scopes);
        Assert.Equal("http://localhost", none.RedirectUri);
        Assert.ThrowsAny<Exception>(() => MsalSettings.Parse("{\"Tenant\":\"t1\"}"));
        Assert.ThrowsAny<Exception>(() => MsalSettings.Parse("not json"));
    }
}

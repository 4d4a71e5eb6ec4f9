using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using Microsoft.Identity.Client;

namespace CalriTia.Data.Net;

internal static class TokenCacheHelper
{
    /// <summary>
    /// The cache file sits beside the executable, so every user of one install shares the path,
    /// while the encryption stays per user.
    /// </summary>
    static TokenCacheHelper()
    {
        CacheFilePath = Assembly.GetExecutingAssembly().Location + ".msalappcache.bin3";
    }

    /// <summary>
    /// Название файла для сохранения учетных данных
    /// </summary>
    public static string CacheFilePath { get; }

    private static readonly object FileLock = new object();

    static public void BeforeAccessNotification(TokenCacheNotificationArgs args)
    {
        // The lock serializes file reads and writes across threads in this process only.
        lock (FileLock)
        {
            try
            {
                args.TokenCache.DeserializeMsalV3(File.Exists(CacheFilePath)
                    ? ProtectedData.Unprotect(File.ReadAllBytes(CacheFilePath),
                        null,
                        DataProtectionScope.CurrentUser)
                    : null);
            }
            catch (CryptographicException)
            {
                // A file saved by another Windows user of the same install cannot be decrypted by
                // this user, so the cache starts empty and the user signs in again.
                args.TokenCache.DeserializeMsalV3(null);
            }
        }
    }

    static public void AfterAccessNotification(TokenCacheNotificationArgs args)
    {
        // Writes only when MSAL reports a change, avoiding a disk write on every token read.
        if (args.HasStateChanged)
        {
            lock (FileLock)
            {
                // reflect changes in the persistent store
                File.WriteAllBytes(CacheFilePath,
                    ProtectedData.Protect(args.TokenCache.SerializeMsalV3(),
                        null,
                        DataProtectionScope.CurrentUser));
            }
        }
    }

    /// <summary>
    /// Call once on the token cache before the first token request, so the cache loads from disk
    /// first.
    /// </summary>
    internal static void EnableSerialization(ITokenCache tokenCache)
    {
        tokenCache.SetBeforeAccess(BeforeAccessNotification);
        tokenCache.SetAfterAccess(AfterAccessNotification);
    }
}

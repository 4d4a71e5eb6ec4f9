namespace CalriTia.Data.Net;

/// <summary>
/// Success is the only status that NetworkResult counts as success.
/// </summary>
public enum NetworkStatus
{
    Success,
    Canceled,
    Timeout,
    Error400, // Ошибка сервера - это какая-то ошибка в запросе нам
    Error404, // несуществующее API так-то
    Error500, // ошибка сервера - это ошибка НА сервера
    /// <summary>
    /// Error0 and Error006 map the body "result" values "0" and "S006".
    /// </summary>
    Error0,
    Error006,
    Error
}

namespace Lannetra.Service.Intranet.SecureHttp
{
    /// <summary>
    /// A service reached by GET URLs: answers the path and query below its service name.
    /// </summary>
    public interface IRestService
    {
        string WebGet(string url);
    }
}

/*
 * Implementations report through the bool whether the URL segments matched and return a result
 * string.
 */
namespace Lannetra.Service.Intranet.Connection.Templates
{
    public interface IHandler
    {
        bool Match(string[] url, out string result);
    }
}

/*
 * Three named exception targets, numbered 0, 1 and 2 in declaration order.
 */
namespace Lannetra.Service.Intranet.Connection
{
    public enum ExceptionTarget {
        None,
        PassThrough,
        ShowToast
    }
}

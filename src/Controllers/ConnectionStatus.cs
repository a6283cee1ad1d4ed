/*
 * Three connection states; None is the default zero value.
 */
namespace De.Lantavo.Client.Common.Controllers
{
    public enum ConnectionStatus
    {
        None,
        Disconnected,
        Connected
    }
}

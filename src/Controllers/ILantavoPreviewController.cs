namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Receives the previews that the server renders for this client.
    /// </summary>
    public interface ILantavoPreviewController : ILantavoController, ILantavoDownloadAcceptor
    {
    }
}

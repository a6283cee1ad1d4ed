namespace De.Lantavo.GraphicsEngine
{
    /// <summary>
    /// The sizes a preview of a page is made in.
    /// </summary>
    public enum LantavoStandardPreviewSize
    {
        Thumbnail,
        Page
    }

    /// <summary>
    /// A tile of a page's preview.
    /// </summary>
    public class LantavoGffPreviewTile
    {
    }

    public class LantavoPixelSize
    {
    }

    public class LantavoPixelSizeWithScaling
    {
    }

    public class LantavoTilePreviewFilterContainer
    {
    }
}

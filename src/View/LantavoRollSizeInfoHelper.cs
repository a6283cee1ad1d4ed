using De.Lantavo.Printer;

namespace De.Lantavo.Client.Common.View
{
    /// <summary>
    /// One entry of the host printer's roll size list: a size of a feeder type and whether it is
    /// loaded for the current medium.
    /// </summary>
    public class LantavoRollSizeInfoHelper
    {
        public LantavoRollSizeInfoHelper(LantavoFeederType feederType, string name)
            : this(feederType, -1, false, 0, 0, name)
        {
        }

        public LantavoRollSizeInfoHelper(LantavoFeederType feederType, int feederMediaSizeId, bool isChecked, double width, double height, string name)
        {
            FeederType = feederType;
            FeederMediaSizeId = feederMediaSizeId;
            IsChecked = isChecked;
            Width = width;
            Height = height;
            Name = name;
        }

        public LantavoFeederType FeederType { get; private set; }

        public int FeederMediaSizeId { get; private set; }

        public bool IsChecked { get; private set; }

        public double Width { get; private set; }

        public double Height { get; private set; }

        public string Name { get; private set; }

        public void CopyContentFrom(LantavoRollSizeInfoHelper other)
        {
            FeederType = other.FeederType;
            FeederMediaSizeId = other.FeederMediaSizeId;
            IsChecked = other.IsChecked;
            Width = other.Width;
            Height = other.Height;
            Name = other.Name;
        }
    }

    /// <summary>
    /// A roll size entry as a list with check boxes shows it.
    /// </summary>
    public class LantavoCheckableRollSizeInfoHelper
    {
        public LantavoCheckableRollSizeInfoHelper(LantavoRollSizeInfoHelper rollSizeInfo)
        {
            RollSizeInfo = rollSizeInfo;
        }

        public LantavoRollSizeInfoHelper RollSizeInfo { get; }
    }
}

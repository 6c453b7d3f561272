using System.Windows.Controls;

namespace LaserControls
{
    /// <summary>
    /// 图层参数界面的主面板
    /// </summary>
    public class LaserGrid : Grid
    {
    }
}

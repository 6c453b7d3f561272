using System.Windows;

namespace LayerParamHost
{
    /// <summary>
    /// 示例宿主程序
    /// </summary>
    public partial class App : Application
    {
    }
}

/*
 * Data context of the layer parameter view. Setting LayerParams announces only that property,
 * while RefreshView announces all properties at once.
 */
using System.ComponentModel;

namespace LayerParamPlane
{
    /// <summary>
    /// 图层参数界面的数据上下文
    /// </summary>
    public class BindingParam : INotifyPropertyChanged
    {
        private string layerParams;

        /// <summary>
        /// 输入的图层参数脚本
        /// </summary>
        public string LayerParams
        {
            get { return layerParams; }
            set
            {
                layerParams = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LayerParams)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 刷新界面：通知所有属性已改变
        /// </summary>
        public void RefreshView()
        {
            // An empty property name tells WPF that every binding on this object should re-read
            // its source.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }
    }
}

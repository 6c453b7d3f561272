using System;
using System.ComponentModel;

namespace LayerParamPlane
{
    /// <summary>
    /// 单个图层参数：参数路径和参数值
    /// </summary>
    [Serializable]
    public class LayerParamInfo : INotifyPropertyChanged
    {
        private string value;

        public LayerParamInfo()
        {
        }

        public LayerParamInfo(string path, string value)
        {
            Path = path;
            this.value = value;
        }

        /// <summary>
        /// Lua path of the parameter, such as "Punch[0].Power".
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// The value as text; a change is announced so bound controls follow edits made from code.
        /// </summary>
        public string Value
        {
            get { return value; }
            set
            {
                if (this.value == value)
                {
                    return;
                }
                this.value = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
            }
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
    }
}

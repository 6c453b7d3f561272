/*
 * Sets the dialog's static template and system-file paths once at startup. Each OpenLayerParams
 * call then opens a modal LayerParamDialog with fixed colours, units and the default parameter
 * script. When the dialog is confirmed, its modify flags, chosen units and returned script are
 * written into Output.
 */
using System;
using System.IO;
using System.Windows;
using LayerParamPlane;

namespace LayerParamHost
{
    /// <summary>
    /// 主窗口：打开图层参数对话框并显示返回的参数
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // The template and the system file are copied beside the program.
            LayerParamDialog.LayerParamIniFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DefaultLayerParams.lua");
            LayerParamDialog.Ch0_PEPmtzFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Ch0_PE.pmtz");
        }

        private void OpenLayerParams(object sender, RoutedEventArgs e)
        {
            // Seven layer colours joined by '-', and the unit indexes velocity-acceleration-time-pressure.
            var dialog = new LayerParamDialog("Red-Orange-Gold-Green-Cyan-Blue-Purple", "0-0-0-0", LayerParamDialog.GetDefaultLayerParam(), this);
            // ShowDialog returns bool?, so only an explicit true updates Output; cancelling or
            // closing leaves the previous text.
            if (dialog.ShowDialog() == true)
            {
                // ModifyFlags is formatted as hexadecimal after "0x", followed by the four units
                // on one line and the returned script below.
                Output.Text = string.Format("ModifyFlags = 0x{0:X}\r\n速度单位 {1}，加速度单位 {2}，时间单位 {3}，压力单位 {4}\r\n\r\nLayerParams =\r\n{5}",
                    dialog.ModifyFlags, dialog.VelocityUnit, dialog.AccelerationUnit, dialog.TimeUnit, dialog.PressureUnit, dialog.LayerParams);
            }
        }
    }
}

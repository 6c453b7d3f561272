// Stand-in for the outside library TechnicLibraryManagerPlane (TechnicLibraryPage): lists the
// technics of the library and hands on the chosen one's layer parameters.
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using NLua;

namespace TechnicLibraryManagerPlane
{
    /// <summary>
    /// 工艺库列表页
    /// </summary>
    public class TechnicLibraryPage : UserControl
    {
        private readonly ListBox technicList = new ListBox { MinWidth = 400, MinHeight = 250, Margin = new Thickness(4) };

        /// <summary>
        /// 确定按钮事件，sender 为本页
        /// </summary>
        public event RoutedEventHandler ConfirmClick;

        public TechnicLibraryPage()
        {
            var confirmButton = new Button { Content = "确定", MinWidth = 75, Margin = new Thickness(4), HorizontalAlignment = HorizontalAlignment.Right };
            confirmButton.Click += Confirm;
            technicList.MouseDoubleClick += Confirm;
            var panel = new DockPanel { Margin = new Thickness(10) };
            DockPanel.SetDock(confirmButton, Dock.Bottom);
            panel.Children.Add(confirmButton);
            panel.Children.Add(technicList);
            Content = panel;
            // The filter properties are set after construction, so the list is read when shown.
            Loaded += (sender, e) => LoadTechnics();
        }

        /// <summary>
        /// 只列出激光功率不超过 LaserPower 的工艺
        /// </summary>
        public bool FilterSourceData { get; set; }

        public double LaserPower { get; set; }

        public bool StartFromTechnicLibrary { get; set; }

        public Window StartWindow { get; set; }

        /// <summary>
        /// A Lua chunk defining the global table SelectedLayerParams with the chosen technic's
        /// layer entries [0]..[N] (the global set last).
        /// </summary>
        public string SelectedLayerParams { get; private set; }

        private void LoadTechnics()
        {
            technicList.Items.Clear();
            foreach (var file in Directory.GetFiles(TechnicLibraryManager.GetInstance().Folder, "*" + TechnicLibraryManager.TechnicFileExtension))
            {
                using (var lua = new Lua())
                {
                    lua.State.Encoding = Encoding.UTF8;
                    try
                    {
                        lua.DoString(File.ReadAllText(file, Encoding.UTF8), "chunk");
                    }
                    catch (NLua.Exceptions.LuaException)
                    {
                        // A file that does not run is no technic.
                        continue;
                    }
                    var info = lua.GetTable("TechnicLibrary_LayerParams.TechnicInfo");
                    double power;
                    if (info == null || FilterSourceData && !(double.TryParse(Convert.ToString(info["LaserPower"]), out power) && power <= LaserPower))
                    {
                        continue;
                    }
                    technicList.Items.Add(new ListBoxItem
                    {
                        Content = string.Format("{0}  {1}  {2}W  {3}", info["Material"], info["MaterialThickness"], info["LaserPower"], info["Remark"]),
                        Tag = file
                    });
                }
            }
        }

        private void Confirm(object sender, RoutedEventArgs e)
        {
            var file = (technicList.SelectedItem as ListBoxItem)?.Tag as string;
            if (file == null)
            {
                return;
            }
            SelectedLayerParams = File.ReadAllText(file, Encoding.UTF8)
                + "\r\nSelectedLayerParams = {}"
                + "\r\nlocal i = 0"
                + "\r\nwhile TechnicLibrary_LayerParams[i] ~= nil do SelectedLayerParams[i] = TechnicLibrary_LayerParams[i]; i = i + 1 end\r\n";
            ConfirmClick?.Invoke(this, e);
        }
    }
}

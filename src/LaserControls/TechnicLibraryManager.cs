/*
 * Lists the .ltpx files of the default technic library folder once, when the control is
 * constructed. Each entry shows the file name without its extension and keeps the full path in
 * Tag. A double-click or the confirm button raises ConfirmEvent only while an item is selected.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Bravevia.Phoenix.UI.LaserControls
{
    /// <summary>
    /// 工艺库文件列表：列出工艺库文件夹中的 .ltpx 文件
    /// </summary>
    public class TechnicLibraryManager : UserControl
    {
        private readonly ListBox fileList = new ListBox { MinWidth = 300, MinHeight = 200, Margin = new Thickness(4) };

        /// <summary>
        /// 确定事件，sender 为本控件
        /// </summary>
        public event RoutedEventHandler ConfirmEvent;

        public TechnicLibraryManager()
        {
            // Calling DefaultLibraryPath also creates the folder, so an empty library gives an
            // empty list rather than an error.
            foreach (var file in Directory.GetFiles(SaveTechnic.DefaultLibraryPath(), "*.ltpx"))
            {
                fileList.Items.Add(new ListBoxItem { Content = Path.GetFileNameWithoutExtension(file), Tag = file });
            }
            fileList.MouseDoubleClick += (sender, e) => Confirm(e);
            var confirmButton = new Button { Content = "确定", MinWidth = 75, Margin = new Thickness(4), HorizontalAlignment = HorizontalAlignment.Right };
            confirmButton.Click += (sender, e) => Confirm(e);
            var panel = new DockPanel();
            DockPanel.SetDock(confirmButton, Dock.Bottom);
            panel.Children.Add(confirmButton);
            panel.Children.Add(fileList);
            Content = panel;
        }

        /// <summary>
        /// 选中工艺文件的完整路径
        /// </summary>
        public string SelectedFilePath
        {
            // Null when nothing is selected, which Confirm uses to suppress the event.
            get { return (fileList.SelectedItem as ListBoxItem)?.Tag as string; }
        }

        private void Confirm(RoutedEventArgs e)
        {
            if (SelectedFilePath != null)
            {
                ConfirmEvent?.Invoke(this, e);
            }
        }
    }
}

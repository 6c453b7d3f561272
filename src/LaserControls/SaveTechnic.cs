/*
 * Builds a two-column form in code: a file-name box, eight technic-remark boxes and a remark box,
 * each beside its label. The save button only raises SaveFileEvent. The handler reads
 * FileSaveName, TechnicRemarks and Remark and does the writing. TechnicLibraryPath starts at the
 * default library folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Bravevia.Phoenix.UI.LaserControls
{
    /// <summary>
    /// 保存工艺文件：文件名、八项工艺备注和备注
    /// </summary>
    public class SaveTechnic : UserControl
    {
        private readonly TextBox fileNameBox = new TextBox { MinWidth = 200, Margin = new Thickness(4) };
        private readonly TextBox remarkBox = new TextBox { MinWidth = 200, Margin = new Thickness(4) };
        private readonly List<TextBox> technicRemarkBoxes = new List<TextBox>();

        /// <summary>
        /// 保存按钮事件，sender 为本控件
        /// </summary>
        public event RoutedEventHandler SaveFileEvent;

        public SaveTechnic()
        {
            // A two-column UniformGrid places children in pairs, so each AddRow call must add
            // exactly one label and then one box to keep them on one row.
            var grid = new UniformGrid { Columns = 2 };
            AddRow(grid, "文件名", fileNameBox);
            // The order ToSingleLayerParams reads the remark fields in.
            foreach (var label in new[] { "材料", "出光模式", "喷嘴直径", "激光功率", "切割气体", "材料厚度", "切割工艺", "自定义" })
            {
                var box = new TextBox { MinWidth = 200, Margin = new Thickness(4) };
                technicRemarkBoxes.Add(box);
                AddRow(grid, label, box);
            }
            AddRow(grid, "备注", remarkBox);
            var saveButton = new Button { Content = "保存", MinWidth = 75, Margin = new Thickness(4), HorizontalAlignment = HorizontalAlignment.Right };
            saveButton.Click += (sender, e) => SaveFileEvent?.Invoke(this, e);
            var panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(grid);
            panel.Children.Add(saveButton);
            Content = panel;
            // Building the control creates the library folder on disk; an exception from
            // CreateDirectory propagates out of the constructor.
            TechnicLibraryPath = DefaultLibraryPath();
        }

        public string FileSaveName
        {
            get { return fileNameBox.Text; }
            set { fileNameBox.Text = value; }
        }

        public string Remark
        {
            get { return remarkBox.Text; }
            set { remarkBox.Text = value; }
        }

        /// <summary>
        /// 八项工艺备注以':'连接：材料、出光模式、喷嘴直径、激光功率、气体、厚度、切割工艺、自定义
        /// </summary>
        public string TechnicRemarks
        {
            // Empty boxes still take their place, so there are always seven ':' separators, as in
            // "Steel::2.0:::::".
            get { return string.Join(":", technicRemarkBoxes.Select(t => t.Text)); }
        }

        /// <summary>
        /// 工艺库文件夹，以目录分隔符结尾
        /// </summary>
        public string TechnicLibraryPath { get; set; }

        /// <summary>
        /// "TechnicLibrary" beside the application, created when missing.
        /// </summary>
        internal static string DefaultLibraryPath()
        {
            // The trailing separator lets callers append a file name directly.
            // TechnicLibraryManager lists this same folder, and CreateDirectory does nothing when
            // the folder already exists.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TechnicLibrary") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(path);
            return path;
        }

        private static void AddRow(Panel grid, string label, TextBox box)
        {
            grid.Children.Add(new TextBlock { Text = label, Margin = new Thickness(4), VerticalAlignment = VerticalAlignment.Center });
            grid.Children.Add(box);
        }
    }
}

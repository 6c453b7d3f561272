// Stand-in for the outside library TechnicLibraryManagerPlane (TechnicInfoPage): edits the eight
// fields that describe a technic.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace TechnicLibraryManagerPlane
{
    /// <summary>
    /// 工艺信息编辑页
    /// </summary>
    public class TechnicInfoPage : UserControl
    {
        private readonly Dictionary<string, TextBox> fields = new Dictionary<string, TextBox>();

        /// <summary>
        /// 确定按钮事件，sender 为本页
        /// </summary>
        public event RoutedEventHandler ConfirmClick;

        public TechnicInfoPage()
        {
            var grid = new UniformGrid { Columns = 2 };
            string[,] names =
            {
                { "LaserPower", "激光功率" }, { "Material", "材料" }, { "MaterialThickness", "材料厚度" }, { "ProcessType", "切割工艺" },
                { "CutGas", "切割气体" }, { "JetType", "出光模式" }, { "JetDiameter", "喷嘴直径" }, { "Remark", "备注" }
            };
            for (int i = 0; i < names.GetLength(0); i++)
            {
                var box = new TextBox { MinWidth = 200, Margin = new Thickness(4) };
                fields[names[i, 0]] = box;
                grid.Children.Add(new TextBlock { Text = names[i, 1], Margin = new Thickness(4), VerticalAlignment = VerticalAlignment.Center });
                grid.Children.Add(box);
            }
            var confirmButton = new Button { Content = "确定", MinWidth = 75, Margin = new Thickness(4), HorizontalAlignment = HorizontalAlignment.Right };
            confirmButton.Click += (sender, e) => ConfirmClick?.Invoke(this, e);
            var panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(grid);
            panel.Children.Add(confirmButton);
            Content = panel;
        }

        public string LaserPower { get { return fields["LaserPower"].Text; } }
        public string Material { get { return fields["Material"].Text; } }
        public string MaterialThickness { get { return fields["MaterialThickness"].Text; } }
        public string ProcessType { get { return fields["ProcessType"].Text; } }
        public string CutGas { get { return fields["CutGas"].Text; } }
        public string JetType { get { return fields["JetType"].Text; } }
        public string JetDiameter { get { return fields["JetDiameter"].Text; } }
        public string Remark { get { return fields["Remark"].Text; } }

        /// <summary>
        /// "Key=Value;" pairs filling the fields; keys are trimmed.
        /// </summary>
        public string TechnicInfo
        {
            set
            {
                foreach (var pair in (value ?? string.Empty).Split(';'))
                {
                    int separator = pair.IndexOf('=');
                    TextBox box;
                    if (separator > 0 && fields.TryGetValue(pair.Substring(0, separator).Trim(), out box))
                    {
                        box.Text = pair.Substring(separator + 1);
                    }
                }
            }
        }

        public int TriggerAction { get; set; }

        public int RefreshRandomNumber { get; set; }
    }
}

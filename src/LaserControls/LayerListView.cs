/*
 * Each time Source is set, the Params script runs in a fresh Lua state and the list is rebuilt.
 * Each item pairs a colour swatch, taken from Colors by layer position, with the layer table's
 * Name. Colors must therefore be assigned before Source, since items are only built in the setter.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NLua;

namespace LaserControls
{
    /// <summary>
    /// 图层列表：每个图层一项，显示图层颜色和名称
    /// </summary>
    public class LayerListView : ListBox
    {
        private string source;

        /// <summary>
        /// 图层颜色，第 i 项对应第 i 个图层
        /// </summary>
        public string[] Colors { get; set; }

        /// <summary>
        /// The Params script: one item for a single-layer script (Params.LayerParams.SingleParams),
        /// else one per layer table, the last table (the global set) left out; item 0 is selected.
        /// </summary>
        public string Source
        {
            get { return source; }
            set
            {
                source = value;
                Items.Clear();
                // The Lua state is disposed once the items are built; items hold only the
                // converted Name strings and brushes.
                using (var lua = new Lua())
                {
                    lua.State.Encoding = Encoding.UTF8;
                    lua.DoString(source, "chunk");
                    LuaTable layerTable = lua.GetTable("Params.LayerParams");
                    var singleParams = layerTable["SingleParams"] as LuaTable;
                    if (singleParams != null)
                    {
                        Items.Add(CreateItem(singleParams, 0));
                    }
                    else
                    {
                        // Keys.Count counts every key of LayerParams, while entries are read with
                        // integer keys 0, 1 and so on. With four keys, items come from keys 0-2.
                        for (int i = 0; i < layerTable.Keys.Count - 1; i++)
                        {
                            Items.Add(CreateItem((LuaTable)layerTable[i], i));
                        }
                    }
                }
                // When at least one item was added, CurLayerIndex becomes 0 after every load; with
                // no items, it stays -1.
                SelectedIndex = 0;
            }
        }

        /// <summary>
        /// 当前图层序号，未选中为 -1
        /// </summary>
        public int CurLayerIndex
        {
            get { return SelectedIndex; }
        }

        private ListBoxItem CreateItem(LuaTable layer, int index)
        {
            var swatch = new Border { Width = 12, Height = 12, Margin = new Thickness(2), BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1) };
            // A missing, too-short or blank colour list leaves the swatch without a background
            // instead of failing.
            if (Colors != null && index < Colors.Length && !string.IsNullOrWhiteSpace(Colors[index]))
            {
                try
                {
                    // ColorConverter accepts colour names such as "Red" and hex text such as
                    // "#FF0000".
                    swatch.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Colors[index]));
                }
                catch (FormatException)
                {
                    // Text that is no colour leaves the swatch empty.
                }
            }
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(swatch);
            panel.Children.Add(new TextBlock { Text = Convert.ToString(layer["Name"]), VerticalAlignment = VerticalAlignment.Center });
            return new ListBoxItem { Content = panel };
        }
    }
}

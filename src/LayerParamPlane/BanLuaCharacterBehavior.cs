/*
 * Filters a TextBox so that characters in a configurable ban list are removed as soon as the text
 * changes, along with control characters below 32 and DEL (127), while the caret stays in place.
 * The ban list is a string dependency property. It is copied into a lookup dictionary on
 * construction and again on each change. Attaching hooks TextChanged and Loaded and sets a tooltip
 * that lists the banned characters, and on Loaded the owning window's Closing event is hooked so
 * the behavior detaches itself. The file also declares GasParam, a plain holder of a gas name,
 * index and maximum value.
 */
using Bravevia.Laser.CommonControlsPlane;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace LayerParamPlane
{

    /// <summary>
    /// 控制textbox输入的字符，主要是禁用lua文本字符，避免程序运行中解析参数异常
    /// </summary>
    public class BanLuaCharacterBehavior : Behavior<TextBox>
    {
        /// <summary>
        /// Changing this property rebuilds charsDict through OnPropertyValueChanged, so the next
        /// text change uses the new list.
        /// </summary>
        public static readonly DependencyProperty BanLuaCharacterProperty =
             DependencyProperty.Register("BanLuaCharacter", typeof(string), typeof(BanLuaCharacterBehavior),
                 new PropertyMetadata(DEFAULT_VAL, OnPropertyValueChanged));
        /// <summary>
        /// Each character of this string is banned on its own; the doubled quote is one banned '"'
        /// character.
        /// </summary>
        private const string DEFAULT_VAL = @"\:*/?""<>|-[]";

        /// <summary>
        /// Lookup of banned characters; only the keys are read, and every value is true.
        /// </summary>
        private Dictionary<Char, Boolean> charsDict = new Dictionary<char, bool>();
        public BanLuaCharacterBehavior()
        {
            // Filled here from the default value because WPF does not raise the property-changed
            // callback for a metadata default.
            this.UpdateCharsDict();
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.Loaded += AssociatedObject_Loaded;
            this.AssociatedObject.TextChanged += AssociatedObject_TextChanged;
            ToolTipService.SetShowDuration(this.AssociatedObject, 3000);
            // The tooltip is built once at attach time, so a later change to BanLuaCharacter does
            // not change its text.
            this.AssociatedObject.ToolTip = Localizer.LS("UI.Controls.LuaCharacterToolTip", "禁用字符：") + "\n" + this.BanLuaCharacter;

        }
        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded is unsubscribed first, so a second Loaded does not add another Closing
            // handler.
            this.AssociatedObject.Loaded -= this.AssociatedObject_Loaded;
            Window.GetWindow(this.AssociatedObject).Closing += this.OnWindowClosing;
        }

        protected override void OnDetaching()
        {
            this.AssociatedObject.TextChanged -= AssociatedObject_TextChanged;
            base.OnDetaching();
        }
        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            Window.GetWindow(this.AssociatedObject).Closing -= this.OnWindowClosing;
            // Detach runs OnDetaching, which removes the TextChanged handler.
            this.Detach();
        }

        /// <summary>
        /// 侦测text的改变事件,移除非法字符
        /// </summary>
        private void AssociatedObject_TextChanged(object sender, TextChangedEventArgs e)
        {
            var text = this.AssociatedObject.Text;
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }
            //记录光标位置
            int caret = this.AssociatedObject.SelectionStart;
            var removedCount = 0;//被移除的文字长度
            StringBuilder sb = new StringBuilder(text.Length);
            var chars = text.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                // A character is kept only if it is not banned, is not below 32 and is not 127, so
                // tab (9) and newline (10) are removed as well.
                if (this.charsDict.ContainsKey(chars[i]) == false && (chars[i] >= 32 && chars[i] != 127))
                {
                    sb.Append(chars[i]);
                }
                else if (i < caret)
                {
                    // Only characters removed before the caret move it. Typing '[' into "ab"
                    // with the caret at 3 gives text "ab" and caret 2.
                    removedCount++;
                }
            }
            var value = sb.ToString();
            //设置text
            if (value != text)
            {
                // The handler is removed while Text is set, so the assignment does not re-enter
                // this method, and it is added back afterwards.
                this.AssociatedObject.TextChanged -= AssociatedObject_TextChanged;
                this.AssociatedObject.Text = value;
                //重新写入文本框时,变成了从头开始写的情况,光标要重定位,不然输入非法字符后会跳转
                this.AssociatedObject.SelectionStart = Math.Min(Math.Max(caret - removedCount, 0), value.Length);
                this.AssociatedObject.TextChanged += AssociatedObject_TextChanged;
            }
        }

        private static void OnPropertyValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as BanLuaCharacterBehavior).UpdateCharsDict();
        }

        /// <summary>
        /// 每次变更时更新
        /// </summary>
		private void UpdateCharsDict()
        {
            // Cleared first, so characters dropped from the new list are no longer banned.
            this.charsDict.Clear();
            var chars = this.BanLuaCharacter;
            for (int i = 0; i < chars.Length; i++)
            {
                var c = chars[i];
                this.charsDict[c] = true;
            }
        }

        public String BanLuaCharacter
        {
            get { return (String)GetValue(BanLuaCharacterProperty); }
            set { this.SetValue(BanLuaCharacterProperty, value); }
        }
    }

    public class GasParam
    {
        public string GasName{ get; set; }
        public int GasIndex{ get; set; }

        public double MaxValue{ get; set; }
    }
}

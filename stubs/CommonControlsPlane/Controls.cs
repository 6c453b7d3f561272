// Stand-in for the outside library CommonControlsPlane (its laser controls): plain WPF controls
// with the members this library uses.
using System.Windows;
using System.Windows.Controls;

namespace Bravevia.Laser.CommonControlsPlane
{
    public class LaserComboBox : ComboBox
    {
    }

    public class LaserUnitLabel : Label
    {
    }

    /// <summary>
    /// TextBox whose Source property (two-way by default) is kept equal to Text.
    /// </summary>
    public class LaserUnitTextBox : TextBox
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(string), typeof(LaserUnitTextBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((TextBox)d).Text = (string)e.NewValue));

        public string Source
        {
            get { return (string)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            Source = Text;
        }
    }

    /// <summary>
    /// The same text box with a Source property, for values in the selectable units.
    /// </summary>
    public class MultiUnitTextBox : LaserUnitTextBox
    {
    }
}

// Stand-in for the outside library CommonControlsPlane (Localizer): it has no language table and
// returns the default text it is given.
namespace Bravevia.Laser.CommonControlsPlane
{
    /// <summary>
    /// 界面文字本地化
    /// </summary>
    public static class Localizer
    {
        /// <summary>
        /// Returns the text for key; this stand-in always returns defaultText.
        /// </summary>
        public static string LS(string key, string defaultText)
        {
            return defaultText;
        }
    }
}

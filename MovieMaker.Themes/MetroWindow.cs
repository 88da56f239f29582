using System.Windows;

namespace MovieMaker.Themes
{
    /// <summary>
    /// The editor's themed window, the base of every window of the module.
    /// </summary>
    public class MetroWindow : Window
    {
    }
}

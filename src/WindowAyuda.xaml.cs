/*
 * WPF window code-behind whose content and behavior come entirely from XAML.
 */
using System.Windows;

namespace Esquemas2
{
    public partial class WindowAyuda : System.Windows.Window
    {
        public WindowAyuda()
        {
            InitializeComponent();
        }
    }
}

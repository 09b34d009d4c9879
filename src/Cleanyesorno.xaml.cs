/*
 * Code-behind for a WPF window whose content comes entirely from its XAML.
 */
namespace GLOW2 {

    /// <summary>
    /// Cleanyesorno
    /// </summary>
    public partial class Cleanyesorno : System.Windows.Window {

        public Cleanyesorno() {
            // Builds the window's controls from XAML; named elements are null until this runs.
            InitializeComponent();
        }
    }
}

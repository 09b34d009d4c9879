/*
 * A yes/no dialog: each button stores its answer and closes the window, and the caller reads that
 * answer afterwards through GetResult.
 */
using System;
using System.Windows;
using System.Windows.Controls;
namespace GLOW2
{
    /// <summary>
    /// YesorNo.xaml の相互作用ロジック
    /// </summary>
    public partial class YesorNo : Window
    {
        /// <summary>
        /// Stays false when the window is closed other than by the two buttons.
        /// </summary>
        private bool return_value;
        public YesorNo()
        {
            InitializeComponent();
        }
        private void No_Click(object sender, RoutedEventArgs e)
        {
            return_value = false;
            Close();
        }
        private void SaveYes_Click(object sender, RoutedEventArgs e)
        {
            return_value = true;
            Close();
        }
        public Boolean GetResult()
        {
            return return_value;
        }
    }
}

/*
 * Shows eight FFT values, each as label text and as a progress bar value, finding both controls by
 * a name with the index appended.
 */
using System.Windows;
using System.Windows.Controls;

namespace GLOW2
{
    /// <summary>
    /// Window2.xaml の相互作用ロジック
    /// </summary>
    public partial class Window2 : Window
    {
        public Window2()
        {
            InitializeComponent();
        }

        /*
         * FFT解析の結果を受け取り、それを表示するラベルとプログレスバーに渡す
         */
        public void UpdateAudioGraph(int[] data)
        {
            if (data == null) return;
            // Reads indices 0 to 7, so data must hold at least eight values.
            for (int i = 0; i < 8; i++)
            {
                Label label = (Label)form1.FindName("testLabel" + i);
                label.Content = data[i].ToString();

                ProgressBar bar = (ProgressBar)form1.FindName("pg" + i);
                bar.Value = data[i];
            }
        }
    }
}

using System.Windows;
using System.Windows.Controls;
namespace GLOW2
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
    }
}

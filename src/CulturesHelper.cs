using System.Globalization;
using System.Threading;

namespace GLOW2
{
    static class CulturesHelper
    {
        /// <summary>
        /// Properties.Resources' strings and the current thread's UI culture follow culture.
        /// </summary>
        public static void ChangeCulture(CultureInfo culture)
        {
            Properties.Resources.Culture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
        }
    }
}

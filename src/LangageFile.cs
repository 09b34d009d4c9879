using System;
using System.IO;

namespace GLOW2
{
    /// <summary>
    /// Keeps the chosen language code, 0 to 6 in the order of Setting's list, in a file under the
    /// user's application data folder.
    /// </summary>
    class LangageFile
    {
        private readonly string path = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GLOW2", "langage.txt");

        /// <summary>
        /// 0, en-US, when nothing usable is saved.
        /// </summary>
        public int Getlang()
        {
            int lang;
            if (File.Exists(path) && int.TryParse(File.ReadAllText(path).Trim(), out lang) && lang >= 0 && lang <= 6)
                return lang;
            return 0;
        }

        public void Setlang(int lang)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, lang.ToString());
        }
    }
}

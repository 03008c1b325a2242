/*
 * Reads integer layout values from the Generic.xaml resource dictionary, which is loaded once when
 * the class is first used.
 */
using System.Collections;
using System.Windows;

namespace FenvoDex.USTools
{
    class ResourceGetter
    {
        static ResourceDictionary dic = new ResourceDictionary() { Source = new System.Uri(AppInfo.ResourceFileBasePath + @"component/Themes/Generic.xaml", System.UriKind.RelativeOrAbsolute) };

        /// <summary>
        /// Scans the entries for the key and parses the value's text with int.TryParse; a missing
        /// key, or text that is not a whole number such as "300.5", yields 0.
        /// </summary>
        internal static int Get_InfoAreaWidth()
        {
            foreach (DictionaryEntry d in dic)
            {
                string k = d.Key.ToString();
                string v = d.Value.ToString();
                if (k == "InfoAreaWidth")
                {
                    int h = 0;
                    int.TryParse(v, out h);
                    return h;
                }
            }
            return 0;
        }

        /// <summary>
        /// Same lookup as Get_InfoAreaWidth, but for the "GrayBarWidth" key.
        /// </summary>
        internal static int Get_GrayBarWidth()
        {
            foreach (DictionaryEntry d in dic)
            {
                string k = d.Key.ToString();
                string v = d.Value.ToString();
                if (k == "GrayBarWidth")
                {
                    int h = 0;
                    int.TryParse(v, out h);
                    return h;
                }
            }
            return 0;
        }
    }
}

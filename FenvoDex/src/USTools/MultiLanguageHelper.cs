using System.Collections;
using System.Resources;
using System.Threading;
using System.Windows;

namespace FenvoDex.USTools
{
    /// <summary>
    /// The current UI language as the report files name it: ReportTemplates\ReportMenu\&lt;region&gt;\
    /// and ReportTemplates\template-&lt;region&gt;.xaml, with region names like "zh-cn", "en-us".
    /// </summary>
    public static class MultiLanguageHelper
    {
        public static string GetLanguageRegionStr()
        {
            return Thread.CurrentThread.CurrentUICulture.Name.ToLower();
        }

        /// <summary>
        /// Localized report templates end with this before ".xaml".
        /// </summary>
        public static string GetReportSuffixStr()
        {
            return "-" + GetLanguageRegionStr();
        }

        /// <summary>
        /// The program's strings for the current UI language, keyed by their resource names.
        /// </summary>
        public static ResourceDictionary GetLanguageRes()
        {
            ResourceDictionary dic = new ResourceDictionary();
            ResourceSet set = Properties.Resources.ResourceManager.GetResourceSet(Thread.CurrentThread.CurrentUICulture, true, true);
            foreach (DictionaryEntry entry in set)
            {
                if (entry.Value is string)
                {
                    dic[entry.Key] = entry.Value;
                }
            }
            return dic;
        }
    }
}

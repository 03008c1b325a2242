/*
 * Keeps an examination name with its settings stored as JSON text rather than a live JObject, so
 * each get parses a new JObject from that text and each set serializes the given object again.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace FenvoDex.Model
{
    public class USExaminationItem
    {
        public string examinationName;
        private string examinationSettingsString;
        public JObject getExaminationSettings()
        {
            try
            {
                // Any exception, including the cast failure when the JSON is not an object, is
                // swallowed and reported as null.
                return (JObject)JsonConvert.DeserializeObject(this.examinationSettingsString);
            }
            catch (Exception)
            {
                return null;
            }
        }
        public void setExaminationSettings(JObject settings)
        {
            if (settings == null)
            {
                this.examinationSettingsString = "";
                return;
            }
            this.examinationSettingsString = settings.ToString();
        }
        public USExaminationItem(string name, JObject settings)
        {
            this.examinationName = name;
            // A null argument leaves the string null, whereas setExaminationSettings stores empty
            // text for null.
            if (settings != null)
            {
                this.examinationSettingsString = settings.ToString();
            }
        }
    }
}

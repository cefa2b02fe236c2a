// Stand-in for UnityEngine's PlayerPrefs: kept as key=value lines in PlayerPrefs.txt in the working
// directory, so values last from one run to the next.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        const string path = "PlayerPrefs.txt";

        static Dictionary<string, string> values;

        static Dictionary<string, string> Values
        {
            get
            {
                if (values != null) return values;

                values = new Dictionary<string, string>();
                if (File.Exists(path))
                {
                    foreach (string line in File.ReadAllLines(path))
                    {
                        int separator = line.IndexOf('=');
                        if (separator > 0) values[line.Substring(0, separator)] = line.Substring(separator + 1);
                    }
                }
                return values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out string value) && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int result) ? result : defaultValue;
        }

        public static void SetInt(string key, int value) => Values[key] = value.ToString(CultureInfo.InvariantCulture);

        public static string GetString(string key, string defaultValue = "")
        {
            return Values.TryGetValue(key, out string value) ? value : defaultValue;
        }

        public static void SetString(string key, string value) => Values[key] = value;

        public static void DeleteKey(string key) => Values.Remove(key);

        public static void DeleteAll()
        {
            values = new Dictionary<string, string>();
            File.Delete(path);
        }

        /// <summary>
        /// Only this call writes the file. Unity also saves PlayerPrefs on its own when the
        /// application quits, but Application.Quit in these stubs does not.
        /// </summary>
        public static void Save() => File.WriteAllLines(path, Values.Select(pair => pair.Key + "=" + pair.Value));
    }
}

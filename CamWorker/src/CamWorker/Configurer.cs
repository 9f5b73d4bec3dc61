/*
 * Keeps an INI file in memory as case-insensitive sections of case-insensitive keys. The
 * constructor loads the file once, and every write saves the whole file again. Reads and writes
 * lock the section dictionary, so one instance can be shared between threads. The integer calls go
 * through the string ones.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace CamWorker
{
    /// <summary>
    /// Настройки в ini-файле: [раздел], затем ключ=значение. Каждая запись сразу сохраняет файл
    /// </summary>
    public class Configurer
    {
        private string fileName;
        private Dictionary<string, Dictionary<string, string>> sections =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public Configurer(string fileName)
        {
            this.fileName = fileName;
            // A missing file gives an empty configuration, and the first write creates it.
            if (!File.Exists(fileName))
                return;
            Dictionary<string, string> section = null;
            foreach (string line in File.ReadAllLines(fileName))
            {
                string l = line.Trim();
                int eq = l.IndexOf('=');
                // Lines before any section header, and lines with no key before '=', are dropped.
                // With "a=b=c" the key is "a" and the value is "b=c". A repeated key keeps its
                // last value.
                if (l.StartsWith("[") && l.EndsWith("]"))
                    section = GetSection(l.Substring(1, l.Length - 2));
                else if (section != null && eq > 0)
                    section[l.Substring(0, eq).Trim()] = l.Substring(eq + 1).Trim();
            }
        }

        private Dictionary<string, string> GetSection(string name)
        {
            Dictionary<string, string> section;
            // Sections are created on demand, both while loading and on any lookup.
            if (!sections.TryGetValue(name, out section))
            {
                section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                sections[name] = section;
            }
            return section;
        }

        /// <summary>
        /// Строка по ключу, пустая строка, если ключа нет
        /// </summary>
        public string ReadConfigStr(string section, string key)
        {
            lock (sections)
            {
                string value;
                // Reading an unknown section adds it empty, so the next write also saves it as a
                // bare header.
                return GetSection(section).TryGetValue(key, out value) ? value : "";
            }
        }

        /// <summary>
        /// Число по ключу, -1, если ключа нет или там не число
        /// </summary>
        public int ReadConfig(string section, string key)
        {
            int value;
            // A stored "12abc" gives -1, and so does a stored -1, so callers can't tell it from a
            // missing key.
            return int.TryParse(ReadConfigStr(section, key), out value) ? value : -1;
        }

        public void WriteConfigStr(string section, string key, string value)
        {
            lock (sections)
            {
                GetSection(section)[key] = value;
                // The file is rebuilt from memory, so the original file's comments, blank lines
                // and dropped lines are lost. Sections and keys are written in the dictionaries'
                // enumeration order.
                List<string> lines = new List<string>();
                foreach (KeyValuePair<string, Dictionary<string, string>> s in sections)
                {
                    lines.Add("[" + s.Key + "]");
                    foreach (KeyValuePair<string, string> k in s.Value)
                        lines.Add(k.Key + "=" + k.Value);
                }
                File.WriteAllLines(fileName, lines);
            }
        }

        public void WriteConfig(string section, string key, int value)
        {
            WriteConfigStr(section, key, value.ToString());
        }
    }
}

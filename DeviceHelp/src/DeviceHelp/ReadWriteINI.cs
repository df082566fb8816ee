/*
 * Reads and writes key=value pairs under [section] headers in a plain-text INI file, parsing each
 * line by hand. Reads and writes both load the whole file into a list of lines; writes then edit
 * the list and rewrite the file from the start. A static lock serializes file access within the
 * process. Failures come back as the caller's default or as false, never as exceptions. Matching
 * is exact and case-sensitive, with no trimming of spaces.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DeviceHelp
{
    public class ReadWriteINI
    {
        public static string DefaultPath
        {
            get
            {
                return AppDomain.CurrentDomain.BaseDirectory + "config.ini";
            }
        }
        /// <summary>
        /// Accepts only a line that is exactly a bracketed name with no inner brackets: "[config]"
        /// gives "config", while "[]", " [config]" and "[a]b]" give null.
        /// </summary>
        private static string GetSection(string temp)
        {
            try
            {
                if (string.IsNullOrEmpty(temp))
                {
                    return null;
                }
                if (temp.Length < 3)
                {
                    return null;
                }
                if (temp[0] != '[' || temp[temp.Length - 1] != ']')
                {
                    return null;
                }
                string section = temp.Substring(1, temp.Length - 2);
                if (section.IndexOf('[') >= 0 || section.IndexOf(']') >= 0)
                {
                    return null;
                }
                return section;
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Matches when the line starts with key and the next character is '='. For key "Port",
        /// "Port=61602" yields "61602", but "Port = 1" and "Ports=1" fail. A line equal to the key
        /// throws on the index check, and the catch returns false.
        /// </summary>
        private static bool GetValue(string temp, string key, out string value)
        {
            value = "";
            try
            {
                if (string.IsNullOrEmpty(key))
                {
                    return false;
                }
                if (key[key.Length - 1] == '=')
                {
                    return false;
                }
                if (string.IsNullOrEmpty(temp))
                {
                    return false;
                }
                if (temp.Length < key.Length)
                {
                    return false;
                }
                for (int i = 0; i < key.Length; i++)
                {
                    if (temp[i] != key[i])
                    {
                        return false;
                    }
                }
                if (temp[key.Length] != '=')
                {
                    return false;
                }
                value = temp.Substring(key.Length + 1);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Returns the first header equal to section, so a duplicated section is only ever read or
        /// written at its first occurrence.
        /// </summary>
        private static int FindSectionIndex(List<string> list, string section)
        {
            try
            {
                for (int i = 0; i < list.Count; i++)
                {
                    if (GetSection(list[i]) == section)
                    {
                        return i;
                    }
                }
                return -1;
            }
            catch (Exception)
            {
                return -1;
            }
        }
        private static object lockObj = new object();
        /// <summary>
        /// Truncates before writing so shorter content leaves no old tail; every line, the last one
        /// included, ends with CRLF.
        /// </summary>
        private static void WriteLines(List<string> list, FileStream fs)
        {
            fs.SetLength(0);
            using (var sw = new StreamWriter(fs))
            {
                foreach (string temp in list)
                {
                    sw.Write(temp + "\r\n");
                }
            }
        }
        private static bool WritePrivateProfileString(string section, string key, string val, string filePath)
        {
            try
            {
                lock (lockObj)
                {
                    // FileShare.Read lets other readers open the file during the rewrite but
                    // blocks other writers, and OpenOrCreate makes a missing file start out empty.
                    using (var fs = File.Open(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read))
                    {
                        List<string> list = new List<string>();
                        using (var sr = new StreamReader(fs))
                        {

                            string temp;
                            while ((temp = sr.ReadLine()) != null)
                            {
                                list.Add(temp);
                            }
                            int sectionIndex = FindSectionIndex(list, section);
                            // A missing section is appended at the end of the file, with this key
                            // as its only entry.
                            if (sectionIndex == -1)
                            {
                                list.Add(string.Format("[{0}]", section));
                                list.Add(string.Format("{0}={1}", key, val));
                                WriteLines(list, fs);
                                return true;
                            }
                            else
                            {
                                string value;
                                // Scans only the lines of this section. An existing key is
                                // overwritten in place, reaching the next header inserts the key
                                // just before it, and running off the end appends it.
                                for (int i = sectionIndex + 1; i < list.Count; i++)
                                {
                                    if (GetValue(list[i], key, out value))
                                    {
                                        list[i] = string.Format("{0}={1}", key, val);
                                        WriteLines(list, fs);
                                        return true;
                                    }
                                    else
                                    {
                                        if (GetSection(list[i]) != null)
                                        {
                                            list.Insert(i, string.Format("{0}={1}", key, val));
                                            WriteLines(list, fs);
                                            return true;
                                        }
                                    }
                                }
                                list.Add(string.Format("{0}={1}", key, val));
                                WriteLines(list, fs);
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
        private static string GetPrivateProfileString(string section, string key, string def, string filePath)
        {
            try
            {
                List<string> list = new List<string>();
                // The lock covers only the file read; parsing runs on the private list after the
                // lock is released. A missing file leaves the list empty, so def is returned.
                lock (lockObj)
                {
                    if (File.Exists(filePath))
                    {
                        using (var fs = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            using (var sr = new StreamReader(fs))
                            {
                                string temp;
                                while ((temp = sr.ReadLine()) != null)
                                {
                                    list.Add(temp);
                                }
                            }
                        }
                    }
                }
                int sectionIndex = FindSectionIndex(list, section);
                if (sectionIndex < 0)
                {
                    return def;
                }
                else
                {
                    string value;
                    // Stops at the next header, so a key from a following section is never
                    // returned.
                    for (int i = sectionIndex + 1; i < list.Count; i++)
                    {
                        if (GetValue(list[i], key, out value))
                        {
                            return value;
                        }
                        if (GetSection(list[i]) != null)
                        {
                            return def;
                        }
                    }
                    return def;
                }
            }
            catch (Exception)
            {
                return def;
            }
        }
        public static string ReadIniData(string Section, string Key, string defaultValue, string iniFilePath)
        {
            try
            {
                return ReadWriteINI.GetPrivateProfileString(Section, Key, defaultValue, iniFilePath);
            }
            catch
            {
                return defaultValue;
            }
        }
        /// <summary>
        /// An empty key is refused before the file is opened.
        /// </summary>
        public static bool WriteIniData(string Section, string Key, string Value, string iniFilePath)
        {
            try
            {
                if (string.IsNullOrEmpty(Key))
                {
                    return false;
                }
                return WritePrivateProfileString(Section, Key, Value, iniFilePath);
            }
            catch
            {
                return false;
            }
        }

    }
}

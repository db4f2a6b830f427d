/*
 * Keeps an INI file's lines in memory, replaces or adds key=value lines inside a named section,
 * and writes all lines back to the same path on Dispose only if setKeyValue was called. Section
 * and key names match ignoring case, and every other line is kept verbatim. A missing file starts
 * empty and is created on the first write.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace WindowsFormsCDROM
{
    /// <summary>
    /// Reads an INI file, changes keys in memory and writes the whole file back on Dispose. Other
    /// sections, keys and lines are kept as they were.
    /// </summary>
    public class TINI : IDisposable
    {
        private readonly string path;
        private readonly List<string> lines = new List<string>();
        private bool changed;

        public TINI(string path)
        {
            this.path = path;
            if (File.Exists(path))
                lines.AddRange(File.ReadAllLines(path));
        }

        public void setKeyValue(string section, string key, string value)
        {
            // changed is set before any search, so writing a value that is already there still
            // makes Dispose rewrite the file.
            changed = true;
            // insertAt ends one past the last non-blank line of the last matching section, so a
            // new key lands after that section's keys rather than after trailing blank lines. A
            // value of -1 means no header matched.
            int insertAt = -1;
            bool inSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                    if (inSection)
                        insertAt = i + 1;
                    continue;
                }
                if (!inSection)
                    continue;
                int eq = line.IndexOf('=');
                if (eq > 0 && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    lines[i] = key + "=" + value;
                    return;
                }
                if (line.Length > 0)
                    insertAt = i + 1;
            }
            if (insertAt < 0)
            {
                lines.Add("[" + section + "]");
                insertAt = lines.Count;
            }
            lines.Insert(insertAt, key + "=" + value);
        }

        public void Dispose()
        {
            if (changed)
                File.WriteAllLines(path, lines.ToArray());
            changed = false;
        }
    }
}

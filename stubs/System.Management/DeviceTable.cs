// Stand-in: the plain text device table that the WMI stand-in and the devcon stand-in share, in
// place of the devices that Windows knows. Its path is in the environment variable
// WMI_DEVICE_TABLE. One device a line, fields split by tabs; the first line that is not a comment
// names the fields (Class, Name, DeviceID, HardwareID, Status, ...). HardwareID may hold several
// ids split by commas. Lines starting with # are comments.
using System;
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    internal class DeviceTable
    {
        public readonly string Path;
        public readonly List<string> Lines = new List<string>();
        public string[] Fields = new string[0];
        public readonly List<int> RowLines = new List<int>();

        public DeviceTable(string path)
        {
            Path = path;
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return;
            Lines.AddRange(File.ReadAllLines(path));
            for (int i = 0; i < Lines.Count; i++)
            {
                if (Lines[i].Trim().Length == 0 || Lines[i].StartsWith("#"))
                    continue;
                if (Fields.Length == 0)
                    Fields = Lines[i].Split('\t');
                else
                    RowLines.Add(i);
            }
        }

        public static DeviceTable FromEnvironment()
        {
            return new DeviceTable(Environment.GetEnvironmentVariable("WMI_DEVICE_TABLE"));
        }

        /// <summary>The row's value of a field, or null when the field is missing or empty.</summary>
        public string Get(int row, string field)
        {
            int column = Array.IndexOf(Fields, field);
            string[] values = Lines[RowLines[row]].Split('\t');
            if (column < 0 || column >= values.Length || values[column].Length == 0)
                return null;
            return values[column];
        }

        public void Set(int row, string field, string value)
        {
            int column = Array.IndexOf(Fields, field);
            List<string> values = new List<string>(Lines[RowLines[row]].Split('\t'));
            while (values.Count <= column)
                values.Add("");
            values[column] = value;
            Lines[RowLines[row]] = string.Join("\t", values.ToArray());
        }

        public void Save()
        {
            File.WriteAllLines(Path, Lines.ToArray());
        }
    }
}

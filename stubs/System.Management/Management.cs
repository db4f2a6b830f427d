// Stand-in for WMI (System.Management), whose Mono copy throws NotImplementedException. Only the
// members that the hotfix programs call. "SELECT * FROM <class>" is answered from the device table
// (see DeviceTable.cs): Win32_PnPEntity gives every device, any other class the rows of that Class.
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementBaseObject
    {
        private readonly DeviceTable table;
        private readonly int row;

        internal ManagementBaseObject(DeviceTable table, int row)
        {
            this.table = table;
            this.row = row;
        }

        public object this[string propertyName]
        {
            get { return table.Get(row, propertyName); }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(DeviceTable table, int row) : base(table, row)
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator(objects);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public class ManagementObjectEnumerator : IEnumerator, IDisposable
        {
            private readonly List<ManagementObject> objects;
            private int index = -1;

            internal ManagementObjectEnumerator(List<ManagementObject> objects)
            {
                this.objects = objects;
            }

            public ManagementBaseObject Current
            {
                get { return objects[index]; }
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }

            public bool MoveNext()
            {
                return ++index < objects.Count;
            }

            public void Reset()
            {
                index = -1;
            }

            public void Dispose()
            {
            }
        }
    }

    public class ManagementObjectSearcher
    {
        private readonly string className;

        public ManagementObjectSearcher(string queryString)
        {
            Match match = Regex.Match(queryString, @"^\s*SELECT\s+\*\s+FROM\s+(\w+)\s*$", RegexOptions.IgnoreCase);
            if (!match.Success)
                throw new ManagementException("Unsupported query: " + queryString);
            className = match.Groups[1].Value;
        }

        public ManagementObjectCollection Get()
        {
            DeviceTable table = DeviceTable.FromEnvironment();
            List<ManagementObject> objects = new List<ManagementObject>();
            for (int row = 0; row < table.RowLines.Count; row++)
            {
                if (string.Equals(className, "Win32_PnPEntity", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(className, table.Get(row, "Class"), StringComparison.OrdinalIgnoreCase))
                    objects.Add(new ManagementObject(table, row));
            }
            return new ManagementObjectCollection(objects);
        }
    }

    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message)
        {
        }
    }
}

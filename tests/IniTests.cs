/*
 * Edits a three-section temp INI file through TINI and compares every line afterwards, so
 * untouched sections, keys and blank lines must survive.
 */
using System;
using System.IO;
using WindowsFormsCDROM;
using Xunit;

namespace Tests
{
    public class IniTests
    {
        [Fact]
        public void SettingAKeyKeepsTheOtherSectionsAndKeys()
        {
            string path = Path.GetTempFileName();
            File.WriteAllLines(path, new[] { "[first]", "a=1", "", "[defaults]", "Name=camera", "Error Code=3", "", "[last]", "b=2" });
            using (TINI ini = new TINI(path))
            {
                ini.setKeyValue("defaults", "Error Code", "0");
                ini.setKeyValue("defaults", "Added", "yes");
                ini.setKeyValue("new", "c", "3");
            }
            // An added key goes before the blank line that ends its section; a new section goes
            // last.
            Assert.Equal(new[] { "[first]", "a=1", "", "[defaults]", "Name=camera", "Error Code=0", "Added=yes", "", "[last]", "b=2", "[new]", "c=3" }, File.ReadAllLines(path));
            File.Delete(path);
        }
    }
}

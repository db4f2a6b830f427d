// Stand-in for devcon.exe, the Windows device console: "disable", "enable" and "status" on the
// devices of the device table (see ../System.Management/DeviceTable.cs). Patterns may hold *, are
// matched without case against each device's hardware ids, and backslashes are dropped on both
// sides, since Mono's shell-style argument parser drops them from USB\VID_... on the way here.
using System;
using System.Management;
using System.Text.RegularExpressions;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: devcon disable|enable|status <hardware id pattern>...");
            return 1;
        }
        string command = args[0].ToLowerInvariant();
        if (command != "disable" && command != "enable" && command != "status")
        {
            Console.Error.WriteLine("devcon: unknown command " + args[0]);
            return 1;
        }
        DeviceTable table = DeviceTable.FromEnvironment();
        int count = 0;
        for (int row = 0; row < table.RowLines.Count; row++)
        {
            if (!Matches(table.Get(row, "HardwareID"), args))
                continue;
            count++;
            if (command == "status")
                Console.WriteLine(table.Get(row, "DeviceID") + ": " + (table.Get(row, "Status") == "OK" ? "Driver is running." : "Device is disabled."));
            else
            {
                table.Set(row, "Status", command == "enable" ? "OK" : "Error");
                Console.WriteLine(table.Get(row, "DeviceID") + ": " + (command == "enable" ? "Enabled" : "Disabled"));
            }
        }
        if (command != "status")
            table.Save();
        Console.WriteLine("{0} device(s) {1}.", count, command == "status" ? "found" : command + "d");
        return 0;
    }

    static bool Matches(string hardwareIds, string[] args)
    {
        if (hardwareIds == null)
            return false;
        foreach (string id in hardwareIds.Split(','))
        {
            for (int i = 1; i < args.Length; i++)
            {
                string pattern = "^" + Regex.Escape(args[i].Replace("\\", "")).Replace("\\*", ".*") + "$";
                if (Regex.IsMatch(id.Trim().Replace("\\", ""), pattern, RegexOptions.IgnoreCase))
                    return true;
            }
        }
        return false;
    }
}

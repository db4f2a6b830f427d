/*
 * Runs each hotfix program under mono as a separate process and checks what it leaves behind: the
 * status column of a private device table, which the stub devcon and the stub System.Management
 * read and write through WMI_DEVICE_TABLE, and the Log.ini in the program's folder. Setup must run
 * before Start and Statuses, since both use the table path that Setup stores. Each test instance
 * works in its own GUID-named home folder, which Dispose deletes.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs the two hotfix programs as the README starts them, on a device table and a home folder
    /// of their own.
    /// </summary>
    public class HotfixTests : IDisposable
    {
        /// <summary>
        /// A new GUID-named folder for each instance keeps tables and logs from being shared
        /// between tests.
        /// </summary>
        private readonly string home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "hotfix-" + Guid.NewGuid().ToString("N"))).FullName;
        private string table;

        public static readonly string Root = FindRoot();

        private static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries' folder until it reaches the folder holding
            // Projects.sln.
            while (!File.Exists(Path.Combine(dir, "Projects.sln")))
                dir = Path.GetDirectoryName(dir);
            return dir;
        }

        private static string Exe(string program)
        {
            // Any name other than "SP5-C" selects the SP8C2 executable.
            return program == "SP5-C"
                ? Path.Combine(Root, "001_WindowsFormsCDROM/src/bin/Debug/net48/SP5CHotFix.exe")
                : Path.Combine(Root, "002_WindowsFormsCDROM/src/bin/Debug/net48/SP8C2HotFix.exe");
        }

        /// <summary>The module's table, with both devices at the given status.</summary>
        private void Setup(string program, string status, bool withDevcon = true)
        {
            string folder = Directory.CreateDirectory(Path.Combine(home, program)).FullName;
            // With withDevcon false, no devcon.exe sits beside the program.
            if (withDevcon)
                File.Copy(Path.Combine(Root, "stubs/devcon/bin/Debug/net48/devcon.exe"), Path.Combine(folder, "devcon.exe"));
            // Log.ini starts with only a section header, so any "Error Code=" line found later was
            // written by the program.
            File.WriteAllText(Path.Combine(folder, "Log.ini"), "[defaults]\n");
            string[] lines = File.ReadAllLines(Path.Combine(Root, "stubs", program == "SP5-C" ? "sp5c-devices.txt" : "sp8c2-devices.txt"));
            // The first two lines are copied unchanged. Every later line has "\tOK" replaced, so a
            // status of "Error" turns "...\tOK" into "...\tError".
            for (int i = 2; i < lines.Length; i++)
                lines[i] = lines[i].Replace("\tOK", "\t" + status);
            table = Path.Combine(home, "devices.txt");
            File.WriteAllLines(table, lines);
        }

        private Process Start(string program, string argument)
        {
            // The argument is appended unquoted, so an empty argument leaves only the quoted
            // executable path.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Exe(program) + "\" " + argument);
            start.UseShellExecute = false;
            start.WorkingDirectory = home;
            start.EnvironmentVariables["HOME"] = home;
            start.EnvironmentVariables["LANG"] = "en_US.UTF-8";
            // With MONO_IOMAP set to all, mono tolerates differences in path case and separators.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            // MONO_PATH makes mono load the stub System.Management.
            start.EnvironmentVariables["MONO_PATH"] = Path.Combine(Root, "stubs/System.Management/bin/Debug/net48");
            start.EnvironmentVariables["WMI_DEVICE_TABLE"] = table;
            return Process.Start(start);
        }

        private string[] Statuses()
        {
            string[] lines = File.ReadAllLines(table);
            // Fewer than four lines are returned as they are, so a comparison against
            // "Error,Error" or two statuses fails and a WaitFor caller can retry.
            if (lines.Length < 4)
                return lines; // devcon is writing it
            // Takes the text after the last tab on the two device lines, for example "Error" from
            // "...\tError".
            return new[] { lines[2].Substring(lines[2].LastIndexOf('\t') + 1), lines[3].Substring(lines[3].LastIndexOf('\t') + 1) };
        }

        private static void ExitsWithin(Process process, int seconds)
        {
            bool exited = process.WaitForExit(seconds * 1000);
            // Kills the process on timeout so that it does not outlive the test, then fails the
            // test.
            if (!exited)
                process.Kill();
            Assert.True(exited, "the program did not exit by itself");
        }

        private static void StaysOpen(Process process, int seconds)
        {
            bool exited = process.WaitForExit(seconds * 1000);
            // Here a timeout is the success case; the still-open form is killed before the
            // assertion.
            if (!exited)
                process.Kill();
            Assert.False(exited, "the form did not stay open");
        }

        [Theory]
        [InlineData("SP5-C", "ON")]
        [InlineData("SP5-C", "")]
        [InlineData("SP8-C2", "ON")]
        [InlineData("SP8-C2", "")]
        public void DisablePathTurnsOffDriveAndInterfaceAndExits(string program, string argument)
        {
            Setup(program, "OK");
            ExitsWithin(Start(program, argument), 30);
            // The last devcon call is not waited for.
            Assert.True(ObdaNorSession.WaitFor(() => string.Join(",", Statuses()) == "Error,Error"), string.Join(",", Statuses()));
        }

        [Theory]
        [InlineData("SP5-C")]
        [InlineData("SP8-C2")]
        public void OffReEnablesTheModuleAndRecordsCodeZero(string program)
        {
            // Both devices start at Error, so OFF has to bring both back to OK.
            Setup(program, "Error");
            ExitsWithin(Start(program, "OFF"), 60);
            Assert.Equal(new[] { "OK", "OK" }, Statuses());
            Assert.Contains("Error Code=0", File.ReadAllText(Path.Combine(home, program, "Log.ini")));
        }

        [Fact]
        public void OffRecordsCodeNineWhenTheDriveStaysOff()
        {
            Setup("SP8-C2", "Error");
            // devcon's *usbstor*sp8* pattern no longer reaches the drive.
            File.WriteAllText(table, File.ReadAllText(table).Replace("USBSTOR\\CdRomSP8", "SCSI\\CdRomSP8"));
            // Only the drive's ID is changed, so the interface is still re-enabled and the drive
            // stays at Error.
            ExitsWithin(Start("SP8-C2", "OFF"), 90);
            Assert.Equal(new[] { "OK", "Error" }, Statuses());
            Assert.Contains("Error Code=9", File.ReadAllText(Path.Combine(home, "SP8-C2", "Log.ini")));
        }

        [Fact]
        public void OffCreatesNoMissingLog()
        {
            Setup("SP5-C", "Error");
            // Checks that OFF does not create the log when it is missing.
            File.Delete(Path.Combine(home, "SP5-C", "Log.ini"));
            ExitsWithin(Start("SP5-C", "OFF"), 60);
            Assert.Equal(new[] { "OK", "OK" }, Statuses());
            Assert.False(File.Exists(Path.Combine(home, "SP5-C", "Log.ini")));
        }

        [Theory]
        [InlineData("SP5-C")]
        [InlineData("SP8-C2")]
        public void UnknownArgumentLeavesTheFormOpenAndTheDevicesAlone(string program)
        {
            Setup(program, "OK");
            // "X" is not one of the arguments the other tests use.
            StaysOpen(Start(program, "X"), 8);
            Assert.Equal(new[] { "OK", "OK" }, Statuses());
        }

        [Theory]
        [InlineData("SP5-C")]
        [InlineData("SP8-C2")]
        public void WithoutDevconNothingChangesAndTheFormStaysOpen(string program)
        {
            Setup(program, "OK", withDevcon: false);
            StaysOpen(Start(program, "ON"), 8);
            Assert.Equal(new[] { "OK", "OK" }, Statuses());
        }

        public void Dispose()
        {
            // An IOException during cleanup is ignored, so a file that cannot be deleted does not
            // fail the test.
            try { Directory.Delete(home, true); } catch (IOException) { }
        }
    }
}

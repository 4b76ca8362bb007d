/*
 * Starts the device program as a dotnet child process with the app's Android head, writes a script
 * of screen commands followed by quit to its standard input, and returns everything it printed.
 * Each instance keeps one data folder and passes it on every run. The option offline runs the
 * program under unshare -n so it has no network. Station() copies the sample data of the station
 * server replacement into a new Station's folder, keeping its subfolders.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace PogodaTorun.Tests
{
    /// <summary>
    /// Runs the device program on the app's Android head, as its README start command does, with a script
    /// of screen commands; gives back what it printed.
    /// </summary>
    public sealed class Device
    {
        /// <summary>
        /// This is the output folder relative to the test project, e.g. bin/Debug/net8.0 when the
        /// tests run from tests/PogodaTorun.Tests/bin/Debug/net8.0. It is joined to the device and
        /// Droid project folders, so all three builds come from the same configuration and
        /// framework.
        /// </summary>
        static readonly string Build = Path.GetRelativePath(Path.Combine(AppContext.BaseDirectory, "../../.."), AppContext.BaseDirectory);
        /// <summary>
        /// Five levels up from that output folder is the repository root, the folder that holds
        /// stubs, tests and PogodaTorun.Droid.
        /// </summary>
        static readonly string Root = Path.Combine(AppContext.BaseDirectory, "../../../../..");

        /// <summary>
        /// Passed as --data on every Run of this instance, so a later run finds the files an
        /// earlier one left there, such as the cached current.json.
        /// </summary>
        public readonly string Data = Phone.TempFolder("device");

        /// <summary>
        /// The station server replacement on a copy of its sample data.
        /// </summary>
        public static Station Station()
        {
            var station = new Station();
            // Walks every subfolder and recreates each file under station.Folder at the same
            // relative path; the folder is created first because File.Copy does not create it.
            foreach (var file in Directory.GetFiles(Path.Combine(Root, "stubs/StationServer/data"), "*", SearchOption.AllDirectories))
            {
                var copy = Path.Combine(station.Folder, Path.GetRelativePath(Path.Combine(Root, "stubs/StationServer/data"), file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            return station;
        }

        public string Run(string script, params string[] options)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
            // offline is removed from the options before they are passed on; instead, dotnet is
            // started through unshare -n, in a new network namespace without a connection to the
            // station server.
            if (Array.IndexOf(options, "offline") >= 0)
            {
                start.FileName = "unshare";
                start.ArgumentList.Add("-n");
                start.ArgumentList.Add("dotnet");
                options = Array.FindAll(options, o => o != "offline");
            }
            // The program gets its arguments in this order: the device program's build, the
            // Android head's build, then --data, --lang pl and finally the caller's options.
            start.ArgumentList.Add(Path.Combine(Root, "stubs/Device", Build, "PogodaTorun.Device.dll"));
            start.ArgumentList.Add(Path.Combine(Root, "PogodaTorun.Droid", Build, "PogodaTorun.Droid.dll"));
            foreach (var option in new[] { "--data", Data, "--lang", "pl" })
                start.ArgumentList.Add(option);
            foreach (var option in options)
                start.ArgumentList.Add(option);
            using var device = Process.Start(start);
            // quit is appended so the program ends after the script's last command; closing
            // standard input marks the end of the script.
            device.StandardInput.Write(script + "\nquit\n");
            device.StandardInput.Close();
            // Reading starts before the wait so that a full output pipe cannot stall the program.
            // After 90 s the program is killed, and Result then holds what it printed up to that
            // point.
            var output = device.StandardOutput.ReadToEndAsync();
            if (!device.WaitForExit(90000))
                device.Kill();
            return output.Result;
        }
    }
}

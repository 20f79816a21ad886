/*
 * Manages the driver's device node by running command-line tools and reading their text output.
 * Installation creates a root-enumerated Display-class node with nefconw and then installs the
 * .inf onto it. Uninstall and restart first find the device's instance ID by parsing pnputil's
 * Display-class listing, then hand that ID to pnputil. Every tool call goes through RunAsync,
 * which turns the exit code into success and returns stdout and stderr together, so callers can
 * show the tool's own messages.
 */
using System.Diagnostics;
using System.IO;
using EasyVirtualDisplayController.Services.Interfaces;

namespace EasyVirtualDisplayController.Services;

/// <summary>
/// Installs, finds, restarts and removes the driver's root-enumerated device with nefconw and pnputil.
/// </summary>
public class DriverService : IDriverService
{
    /// <summary>
    /// Hardware ID given to the device node that nefconw creates.
    /// </summary>
    private const string HardwareId = @"Root\MttVDD";
    private const string DisplayClassGuid = "{4d36e968-e325-11ce-bfc1-08002be10318}";
    /// <summary>
    /// Compared exactly with pnputil's "Device Description" value to pick out the driver's device.
    /// </summary>
    private const string DeviceDescription = "Virtual Display Driver";

    public async Task<bool> CheckInstalledAsync() => await FindInstanceIdAsync() != null;

    /// <summary>
    /// Expects nefconw.exe and the driver's .inf in driverDirectory.
    /// </summary>
    public async Task<(bool Success, string Output)> InstallAsync(string driverDirectory)
    {
        var nefcon = Path.Combine(driverDirectory, "nefconw.exe");
        // Subfolders are searched too, and only the first .inf returned is used.
        var inf = Directory.GetFiles(driverDirectory, "*.inf", SearchOption.AllDirectories).FirstOrDefault();
        if (inf == null)
            return (false, $"No .inf file found in {driverDirectory}.");

        var (created, createOutput) = await RunAsync(nefcon,
            $"--create-device-node --hardware-id {HardwareId} --class-name Display --class-guid {DisplayClassGuid}");
        // If node creation fails, the driver install step is never run.
        if (!created)
            return (false, createOutput);

        var (installed, installOutput) = await RunAsync(nefcon, $"--install-driver --inf-path \"{inf}\"");
        // Both outputs are joined, so a failing second step still shows what the first step
        // printed.
        return (installed, createOutput + installOutput);
    }

    public Task<(bool Success, string Output)> UninstallAsync() => RunOnDeviceAsync("/remove-device");

    public Task<(bool Success, string Error)> RestartDeviceAsync() => RunOnDeviceAsync("/restart-device");

    /// <summary>
    /// Shared by uninstall and restart. A missing device fails with a message and pnputil is not
    /// run.
    /// </summary>
    private static async Task<(bool Success, string Output)> RunOnDeviceAsync(string pnputilCommand)
    {
        var instanceId = await FindInstanceIdAsync();
        if (instanceId == null)
            return (false, $"{DeviceDescription} device not found.");
        return await RunAsync("pnputil", $"{pnputilCommand} \"{instanceId}\"");
    }

    /// <summary>
    /// Reads pnputil's blocks of "Instance ID:" / "Device Description:" lines.
    /// </summary>
    private static async Task<string?> FindInstanceIdAsync()
    {
        var (success, output) = await RunAsync("pnputil", "/enum-devices /class Display");
        if (!success)
            return null;

        string? instanceId = null;
        foreach (var line in output.Split('\n'))
        {
            // Splits only at the first colon, so a value containing colons stays whole. Lines
            // without a colon are skipped.
            var parts = line.Split(':', 2, StringSplitOptions.TrimEntries);
            if (parts.Length < 2)
                continue;
            // Depends on each Instance ID line coming before its Device Description. For example,
            // "Instance ID: ROOT\DISPLAY\0000" followed by "Device Description: Virtual Display
            // Driver" returns "ROOT\DISPLAY\0000".
            if (parts[0] == "Instance ID")
                instanceId = parts[1];
            else if (parts[0] == "Device Description" && parts[1] == DeviceDescription)
                return instanceId;
        }
        // Reached when no block carries the driver's description.
        return null;
    }

    /// <summary>
    /// A tool that can't be started is a failure with its message.
    /// </summary>
    private static async Task<(bool Success, string Output)> RunAsync(string fileName, string arguments)
    {
        try
        {
            using var process = Process.Start(new ProcessStartInfo(fileName, arguments)
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                CreateNoWindow = true,
            })!;
            // Both streams are read at the same time, before waiting for exit, so a full pipe
            // buffer on either one cannot stall the child process.
            var output = process.StandardOutput.ReadToEndAsync();
            var error = process.StandardError.ReadToEndAsync();
            await process.WaitForExitAsync();
            // Success means exit code 0. Any stderr text is appended after stdout.
            return (process.ExitCode == 0, await output + await error);
        }
        catch (Exception ex)
        {
            // For example, a missing nefconw.exe makes Process.Start throw, and that exception's
            // message becomes the output.
            return (false, ex.Message);
        }
    }
}

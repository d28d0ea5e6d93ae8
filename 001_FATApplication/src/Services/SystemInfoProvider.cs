/*
 * Identifies this computer to the Valkyrie service: the machine id is the Windows installation's
 * MachineGuid (64-bit registry view, so a 32-bit process reads the same value), else the
 * system's /etc/machine-id, else the computer name.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace FAT.Application.Services
{
    public interface ISystemInfoProvider
    {
        string MachineId { get; }
    }

    public class SystemInfoProvider : ISystemInfoProvider
    {
        private string _machineId;

        public string MachineId => _machineId ?? (_machineId = ReadMachineId());

        private static string ReadMachineId()
        {
            try
            {
                using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                    .OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                {
                    var guid = key?.GetValue("MachineGuid") as string;
                    if (!string.IsNullOrEmpty(guid))
                        return guid;
                }
            }
            catch (Exception)
            {
                // No Windows registry here (e.g. under Mono); the fallbacks below apply.
            }
            const string machineIdFile = "/etc/machine-id";
            if (File.Exists(machineIdFile))
                return File.ReadAllText(machineIdFile).Trim();
            return Environment.MachineName;
        }
    }
}

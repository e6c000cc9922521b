/*
 * Installs up to four MSI packages named in a DriverConfig, one after another, by running msiexec
 * on each. Each package path is resolved under DrvPath, relative to the folder of the running
 * executable. A missing package is logged and counted as success. A package that fails its
 * signature check ends the whole process. A nonzero msiexec exit code makes the install report
 * false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using WlanWizard.Lib.Common.Data.Config;
using WlanWizard.Lib.Common.Logger;
using WlanWizard.Lib.Common.Signature;

namespace WlanWizard.Lib.Control.Usb
{
    public class DriverController
    {
        public static bool DoInstall(DriverConfig config)
        {
            // The && chain runs Prn, Ipp, Scn and Rsp in that order and stops at the first package
            // that returns false, so the later ones are not run.
            return
                MsiExec(GetMsiPath(config.PrnMsi, config.DrvPath)) &&
                MsiExec(GetMsiPath(config.IppMsi, config.DrvPath)) &&
                MsiExec(GetMsiPath(config.ScnMsi, config.DrvPath)) &&
                MsiExec(GetMsiPath(config.RspMsi, config.DrvPath));
        }

        private static string GetMsiPath(string fileName, string basePath)
        {
            // For example, with the executable in C:\App, basePath Drv and fileName a.msi, this
            // yields C:\App\Drv\a.msi.
            return Path.GetFullPath(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule?.FileName) + "\\" + basePath + "\\" + fileName);
        }

        private static bool MsiExec(string filePath)
        {
            Logger.Inform(LogCategory.Usb, filePath);
            if (!File.Exists(filePath))
            {
                Logger.Warn(LogCategory.Usb, @"msi package not found. skip this install.");
                // Returning true lets DoInstall go on to the next package.
                return true;
            }

            try
            {
                try
                {
                    // The throw sends control to the catch below, so a check that returns false
                    // and a check that throws both end the same way.
                    if (!WinVerifyTrustClass.VerifySignatureOfFileList(new List<string> { filePath }).Item1) throw new Exception(@"-1");
                }
                catch (Exception e)
                {
                    Logger.Error(LogCategory.Basic, @"Internal Error (m). " + e.Message);
                    Logger.Error(LogCategory.Basic, @"----WlanSetup Wizard End (0)----");
                    // The process ends here with code 0, so neither the remaining packages nor
                    // DoInstall's caller continue.
                    Environment.Exit(0);
                }

                using (var p = new Process())
                {
                    p.StartInfo = new ProcessStartInfo(@"msiexec", @"/i """ + filePath + @"""");
                    p.Start();
                    // Blocking until msiexec finishes keeps the packages installing strictly one
                    // at a time.
                    p.WaitForExit();
                    if (p.ExitCode != 0) return false;
                }
            }
            catch (Exception e)
            {
                Logger.Error(LogCategory.Usb, e.Message);
                return false;
            }

            return true;
        }
    }
}

/*
 * Creates two folders on the C: drive and publishes one of them as a read-only SMB share. Main
 * makes the folders, pauses briefly, then writes a PowerShell script to the user's Documents
 * folder and runs it elevated. The script creates the share with read access for Everyone, or
 * grants that access on a share that already exists under the name. The script's folder path must
 * match the one CreateFolders makes, because the share can only point at an existing folder.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Threading;

namespace UserAndShare
{
    class Program
    {
        static void Main(string[] args)
        {
            // The folders must exist before the share step runs, so this call comes first.
            CreateFolders();
            Thread.Sleep(100);            
            RunPowerShellAsAdmin();
        }

        static void CreateFolders()
        {
            string sharedImages = Path.Combine("C:\\", "IZInstantLink", "SharedImages");
            string outputFiles = Path.Combine("C:\\", "IZInstantLink", "IZInstantLinkOutput");

            // Create directories if they don't exist
            if (!Directory.Exists(sharedImages))
            {
                // CreateDirectory also creates the missing parent folder, so the second call finds
                // the parent already there.
                Directory.CreateDirectory(sharedImages);
            }

            if (!Directory.Exists(outputFiles))
            {
                Directory.CreateDirectory(outputFiles);
            }
        }

        static void RunCMD4Share()
        {
             string sharePath = @"C:\IZInstantLink\SharedImages";

            // /k keeps the cmd session open after net share finishes; the grant matches the
            // script's Everyone read access.
            string command = $"/k net share SharedImages={sharePath} /GRANT:Everyone,READ";

            try
            {
                Process.Start(new ProcessStartInfo()
                {
                    FileName = "cmd.exe",
                    Arguments = command,
                    Verb = "runas",
                    UseShellExecute = true,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                });

                Thread.Sleep(100);

            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error: {ex.Message}");
            }
        }


        static void RunPowerShellAsAdmin()
        {
            // Personal resolves to the user's Documents folder; backslashes become forward
            // slashes, which Windows paths also accept.
            string tempPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "myPS.ps1").Replace('\\', '/');

            // Line endings are normalized to \n because a verbatim literal keeps whatever endings
            // the source file was saved with.
            string fileContent = @"##############################################################################################################
# SHARE FOLDER

$FolderPath = ""C:\IZInstantLink\SharedImages""
$ShareName = ""SharedImages""

# Check if the share already exists
$ExistingShare = Get-SmbShare -Name $ShareName -ErrorAction SilentlyContinue

if ($ExistingShare) {
    Write-Host ""The folder is already shared as '$ShareName'""
    
    # Check if it's shared to Everyone
    $Everyone = $ExistingShare | Get-SmbShareAccess | Where-Object {$_.AccountName -eq ""Everyone""
}
    
    if ($Everyone) {
        Write-Host ""The share is already accessible to Everyone""
    } else {
        Write-Host ""The share exists but is not shared to Everyone.Adding Everyone...""
        Grant-SmbShareAccess -Name $ShareName -AccountName ""Everyone"" -AccessRight Read -Force
    }
} else {
    # Share doesn't exist, so create it
    Write-Host ""Creating new share '$ShareName'...""
    New-SmbShare -Name $ShareName -Path $FolderPath -ReadAccess ""Everyone""
}

# Verify the share settings
Get-SmbShareAccess -Name $ShareName
".Replace("\r\n", "\n");

            try
            {
                File.WriteAllText(tempPath, fileContent);

                // The runas verb with shell execution raises a UAC prompt; declining it throws,
                // which the catch below reports. WaitForExit keeps the finally block from deleting
                // the script before PowerShell has read it.
                Process.Start(new ProcessStartInfo
                {
                    FileName = "powershell.exe",
                    Arguments = $"powershell -ExecutionPolicy Bypass -File '{tempPath.Replace("'", "''")}'",
                    Verb = "runas",
                    UseShellExecute = true,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                }).WaitForExit();

                // Wait time
                Thread.Sleep(300);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error: {ex.Message}");
            }
            finally
            {
                // Delete the temporary file
                try { File.Delete(tempPath); } catch { }
            }
        }

    }

}

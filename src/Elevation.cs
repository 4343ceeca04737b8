/*
 * Restarts the switcher through the shell with the "runas" verb, passing the action to run, and
 * ends this instance. If the system prompt is declined, this instance stays open.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;

internal static class Elevation
{
    public static void RelaunchAsAdmin(string args)
    {
        try
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = Application.ExecutablePath,
                Arguments = args,
                UseShellExecute = true,
                Verb = "runas"
            });

            Application.Exit();
        }
        catch (Win32Exception)
        {
            // The prompt was declined.
        }
    }
}

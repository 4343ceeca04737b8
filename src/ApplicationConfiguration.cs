/*
 * Enables visual styles, GDI text rendering by default and system-aware DPI scaling process-wide.
 */
using System.Windows.Forms;

internal static class ApplicationConfiguration
{
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);

        Application.SetHighDpiMode(HighDpiMode.SystemAware);
    }
}

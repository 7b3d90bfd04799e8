/*
 * Starts the app: visual styles on, then the main window until it closes.
 */
namespace Bloatynosy;

internal static class Program
{
    [STAThread]
    private static void Main()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.Run(new MainForm());
    }
}

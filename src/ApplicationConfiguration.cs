namespace Garririo.Windows;

// net48 has no generated ApplicationConfiguration; this does what that generator emits.
internal static class ApplicationConfiguration
{
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
    }
}

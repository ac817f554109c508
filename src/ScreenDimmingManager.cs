/// <summary>
/// A lazily created singleton that forwards allow-sleep, prevent-sleep and user-activity calls to
/// an inner manager, which the constructor always sets to the no-op implementation.
/// </summary>
public class ScreenDimmingManager : IScreenDimmingManager
{
    private static ScreenDimmingManager _instance;

    public static ScreenDimmingManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new ScreenDimmingManager();
            }

            return _instance;
        }
    }

    private ScreenDimmingManager()
    {
        _manager = new NoopScreenDimmingManager();
    }

    private IScreenDimmingManager _manager;

    public void AllowSleep()
    {
        _manager.AllowSleep();
    }

    public void PreventSleep()
    {
        _manager.PreventSleep();
    }

    public void ReportUserActivity()
    {
        _manager.ReportUserActivity();
    }
}

/// <summary>
/// Every call does nothing, so screen sleep is never changed through this path.
/// </summary>
internal class NoopScreenDimmingManager : IScreenDimmingManager
{
    public void AllowSleep()
    {

    }

    public void PreventSleep()
    {

    }

    public void ReportUserActivity()
    {

    }
}

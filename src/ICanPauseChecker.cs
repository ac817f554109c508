/// <summary>
/// Reports through CanPause whether pausing is currently allowed.
/// </summary>
public interface ICanPauseChecker
{
    bool CanPause();
}

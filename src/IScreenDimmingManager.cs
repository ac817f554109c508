/// <summary>
/// Controls device sleep; it is internal, so only this assembly can use it.
/// </summary>
internal interface IScreenDimmingManager
{
    void PreventSleep();
    void AllowSleep();
    void ReportUserActivity();
}

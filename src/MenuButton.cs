/// <summary>
/// On confirm, plays an error sound if disabled; otherwise invokes the child Button's click event.
/// </summary>
public class MenuButton : MenuOption
{
    public override void Selected()
    {
        StoreComponents();
        if (_disabled)
        {
            AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuError);
            return;
        }
        _button.onClick.Invoke();
    }
}

/*
 * A menu button whose highlight colouring applies only to its title text.
 */
using TMPro;

public class MainMenuOptionsButton : MenuButton
{
    protected override void StoreComponents()
    {
        base.StoreComponents();
        _text = new TMP_Text[] {GetTitleText()};
    }
}

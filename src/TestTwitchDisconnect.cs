/*
 * Connects TwitchManager to its channel on Awake and sends the input field's text whenever OnClick
 * is invoked, such as from a UI button.
 */
using TMPro;
using UnityEngine;

public class TestTwitchDisconnect : MonoBehaviour
{
    [SerializeField] private TMP_InputField _input;

    // Use this for initialization
    void Awake()
    {
        Singleton<TwitchManager>.Instance.ConnectToChannel();
    }

    public void OnClick()
    {
        Singleton<TwitchManager>.Instance.SendMessage(_input.text);
    }
}

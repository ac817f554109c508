/*
 * Wraps one Rewired player as the game's input source and answers menu confirm, back and
 * any-button queries through static helpers. Instance creates the object lazily, and the
 * constructor stores itself so later calls reuse that object.
 */
using Rewired;
using UnityEngine;

public class InputDeviceManager
{
    static InputDeviceManager _instance = null;

    private Rewired.Player _inputDevice;

    public static InputDeviceManager Instance
    {
        get
        {
            if (_instance == null)
            {
                return new InputDeviceManager();
            }
            else
            {
                return _instance;
            }
        }
    }
    
    private InputDeviceManager()
    {
        _instance = this;
        ResetInputDevice();
    }

    public void ResetInputDevice(int playerId = 0)
    {
        // Selects which Rewired player the helpers read from; by default that is player 0.
        _inputDevice = ReInput.players.GetPlayer(playerId);
    }

    /// <summary>
    /// When true, GetMenuConfirmAction and GetMenuBackAction swap their actions.
    /// </summary>
    private static bool _switchDefaultMenuConfirmAndBack = false;

    public static bool MenuBackDown()
    {
        // Input here is the Rewired player property, not UnityEngine.Input, so the argument is a
        // Rewired action id.
        return Input.GetButtonDown(GetMenuBackAction());
    }

    public static bool MenuConfirmDown()
    {
        return Input.GetButtonDown(GetMenuConfirmAction());
    }

    public static Rewired.Player Input
    {
        get
        {
            return Instance._inputDevice;
        }
    }

    static int GetMenuConfirmAction()
    {
        if (_switchDefaultMenuConfirmAndBack)
        {
            return RewiredConsts.Action.MenuBack;
        }
        return RewiredConsts.Action.MenuConfirm;
    }

    static int GetMenuBackAction()
    {
        if (_switchDefaultMenuConfirmAndBack)
        {
            return RewiredConsts.Action.MenuConfirm;
        }
        return RewiredConsts.Action.MenuBack;
    }
    
    public static bool GetAnyButton()
    {
        // Returns true if any controller assigned to the current Rewired player has a button
        // pressed.
        foreach (Controller controller in Input.controllers.Controllers)
        {
            if (controller.GetAnyButton())
            {
                return true;
            }
        }

        return false;
    }
}

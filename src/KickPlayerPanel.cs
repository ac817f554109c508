/*
 * Shows a list of players that can be kicked and a confirmation view, and cross-fades between the
 * two. Reset must run first. It stores the players, fills or hides the slot buttons, places the
 * back button, makes both views transparent and disables both button groups. A coroutine then
 * sizes the buttons and stars one frame later. Picking a slot records its index and fades in the
 * confirmation view; Yes kicks that player through the game manager and closes the menu through
 * the pause component, and No fades back to the list.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class KickPlayerPanel : MonoBehaviour
{
#region INSPECTOR_FIELDS
    [SerializeField] private GameObject _playerListUi;
    [SerializeField] private GameObject _areYouSureUi;
    [SerializeField] private RectTransform _playerListBackButton;
    [SerializeField] private RectTransform[] _buttonHolders;
    [SerializeField] private TMP_Text[] _buttonLabels;
    [SerializeField] private RectTransform[] _leftStars;
    [SerializeField] private RectTransform[] _rightStars;
    [SerializeField] private MenuButtonGroup _playerListGroup;
    [SerializeField] private MenuButtonGroup _areYouSureGroup;
    [SerializeField] private TMP_Text _areYouSureHeader;
    [SerializeField] private LocalPlayWebPauseGame _pause;
    [SerializeField] private TMP_Text _subHeaderText;
#endregion
#region LOCAL_VARS
    /// <summary>
    /// Duration in seconds of each cross-fade; the fades use unscaled time, so they advance even
    /// when Time.timeScale is zero.
    /// </summary>
    private const float _fadeTime = 0.15f;
    private List<Graphic> _playerListGraphics;
    private List<Graphic> _areYouSureGraphics;
    private List<PlayerAndColor> _players;
    private bool _initialized;
    /// <summary>
    /// Index into _players of the player awaiting confirmation; written by PlayerSelectedToKick and
    /// read by AreYouSureYes.
    /// </summary>
    private int _selectedIndex;
    #endregion

    private void Awake()
    {
        Initialize();
    }

    /// <summary>
    /// The _initialized flag means the graphic lists are collected only once, however many times
    /// this is called.
    /// </summary>
    private void Initialize()
    {
        if (_initialized)
            return;
        _playerListGraphics = _playerListUi.GetAlphaChangingGraphics();
        _areYouSureGraphics = _areYouSureUi.GetAlphaChangingGraphics();
        _initialized = true;
    }

    public void Reset(List<PlayerAndColor> players)
    {
        _players = players;
        // Kicking is offered when more than the minimum number of players are present, or at any
        // count while the game is still waiting for players to join.
        bool kickUiState = players.Count > WtdConstants.MIN_PLAYERS || PunCallbackSingleton<LocalPlayWebGameManager>.Instance.GetGameState() ==
            LocalPlayWebGameManager.GameState.WaitingForPlayersToJoin;
        if (kickUiState)
        {
            // An empty list can only reach this point through the waiting-for-players condition,
            // since zero never exceeds the minimum.
            _subHeaderText.text = _players.Count == 0
                ? "Ningun jugador se ha unido."
                : "Selecciona al jugador que quieras echar del juego.";
        }
        else
        {
            _subHeaderText.text = "El juego requiere de al menos " + WtdConstants.MIN_PLAYERS + " jugadores.\nSi quieres echar a un jugador, sal e inicia una nueva partida.";
        }
        // Loops over the label slots rather than the players, so extra slots are hidden, and every
        // slot is hidden when kicking is blocked; _buttonHolders must be at least as long as
        // _buttonLabels.
        for (int i = 0; i < _buttonLabels.Length; i++)
        {
            if (i >= players.Count || !kickUiState)
            {
                _buttonHolders[i].gameObject.SetActive(false);
                continue;
            }
            _buttonLabels[i].text = players[i].name;
            _buttonLabels[i].ForceMeshUpdate();
            // The slot is shown by activating the label's parent object.
            _buttonLabels[i].transform.parent.gameObject.SetActive(true);
        }
        var backPos = _playerListBackButton.anchoredPosition;
        // Example: 3 players gives y = 3 * -80 - 40 = -280, one 80-unit row below the third name;
        // when kicking is blocked, y = -40.
        backPos.y = (kickUiState ? players.Count : 0) * -80 - 40;
        _playerListBackButton.anchoredPosition = backPos;
        // A forced refresh makes the group rebuild its list from only the slots that were just
        // activated.
        _playerListGroup.StoreButtons(true);
        _playerListGraphics.SetAlpha(0);
        _areYouSureGraphics.SetAlpha(0);
        _playerListUi.SetActive(true);
        _areYouSureUi.SetActive(false);
        _playerListGroup.UpdateSelected(0);
        _areYouSureGroup.UpdateSelected(0);
        _playerListGroup.enabled = false;
        _areYouSureGroup.enabled = false;
        // Star placement needs measured text bounds, so it runs a frame later in
        // PlacePlayerListStars.
        StartCoroutine(PlacePlayerListStars());
    }

    private IEnumerator PlacePlayerListStars()
    {
        yield return null; // Need to let layout update
        for (int i = 0; i < _buttonLabels.Length; i++)
        {
            // Runs for every slot, hidden or not. Example: a label 100 units wide gives a holder
            // width of 125 and starX = 100, placing the left star at +100 and the right star at
            // -100.
            float width = _buttonLabels[i].textBounds.size.x;
            var holderSize = _buttonHolders[i].sizeDelta;
            holderSize.x = width + 25;
            _buttonHolders[i].sizeDelta = holderSize;
            float starX = width/2 + 50;
            _leftStars[i].anchoredPosition = new Vector2(starX, 0);
            _rightStars[i].anchoredPosition = new Vector2(-starX, 0);
        }
    }

    public void PlayerSelectedToKick(int index)
    {
        // Indices at or beyond the current player count are ignored.
        if (index >= _players.Count)
            return;
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect);
        _selectedIndex = index;
        _areYouSureHeader.text = "Are you sure you want to kick \"" + _players[index].name + "\"?";
        StartCoroutine(ShowAreYouSure());
    }

    /// <summary>
    /// Both groups stay disabled during the fade so no menu input is handled mid-transition; only
    /// the confirmation group is re-enabled afterwards.
    /// </summary>
    private IEnumerator ShowAreYouSure()
    {
        _playerListGroup.enabled = false;
        _areYouSureGroup.enabled = false;
        _areYouSureGroup.UpdateSelected(0);
        _areYouSureUi.SetActive(true);
        float elapsed = 0;
        // Mathf.Lerp clamps its factor to 1, so the last frame, where elapsed passes _fadeTime,
        // still lands on exactly full and zero alpha.
        while (elapsed <= _fadeTime)
        {
            elapsed += Time.unscaledDeltaTime;
            _areYouSureGraphics.SetAlpha(Mathf.Lerp(0, 1, elapsed / _fadeTime));
            _playerListGraphics.SetAlpha(Mathf.Lerp(1, 0, elapsed / _fadeTime));
            yield return null;
        }
        // The list is deactivated only after it has fully faded out.
        _playerListUi.SetActive(false);
        _areYouSureGroup.enabled = true;
    }

    public void AreYouSureYes()
    {
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect);
        _areYouSureGroup.enabled = false;
        // The confirmation group was disabled just above, which stops its Update from reading
        // another confirm press after the kick.
        PunCallbackSingleton<LocalPlayWebGameManager>.Instance.KickPlayer(_players[_selectedIndex].playerId);
        _pause.CloseKickPlayerMenu(true);
    }

    public void AreYouSureNo()
    {
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect);
        StartCoroutine(HideAreYouSure());
    }

    /// <summary>
    /// Mirrors ShowAreYouSure. Here the list group is re-enabled and the confirmation view is
    /// deactivated once the fade ends.
    /// </summary>
    private IEnumerator HideAreYouSure()
    {
        _playerListGroup.enabled = false;
        _areYouSureGroup.enabled = false;
        _playerListUi.SetActive(true);
        float elapsed = 0;
        while (elapsed <= _fadeTime)
        {
            elapsed += Time.unscaledDeltaTime;
            _areYouSureGraphics.SetAlpha(Mathf.Lerp(1, 0, elapsed / _fadeTime));
            _playerListGraphics.SetAlpha(Mathf.Lerp(0, 1, elapsed / _fadeTime));
            yield return null;
        }
        _playerListGroup.enabled = true;
        _areYouSureUi.SetActive(false);
    }
}

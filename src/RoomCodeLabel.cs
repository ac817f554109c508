/*
 * Shows the current Photon room name or a masked placeholder, depending on the saved
 * hide-room-code setting and a static flag. A button press or a click on any label flips that
 * flag. Every label adds UpdateDisplay to a static delegate in Start and removes it in OnDestroy,
 * so one toggle refreshes all labels at once.
 */
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class RoomCodeLabel : MonoBehaviour, IPointerClickHandler
{
    [SerializeField]
    private TMP_Text _code;

    [SerializeField]
    private RoomCodeShowHideUi _showHide;

    private string _hiddenLabel = "";
    private string _visibleLabel = "";

    /// <summary>
    /// Shared by every label; Reset sets it back to true so labels start masked.
    /// </summary>
    public static bool _shouldHideRoomCodeIfEnabled = true;
    public delegate void RoomLabelClickedCallback();
    public static RoomLabelClickedCallback _roomLabelClickedCallbacks;
    private static float _lastButtonToggle = 0;

    public static void Reset()
    {
        _shouldHideRoomCodeIfEnabled = true;
    }

    void Start()
    {
        _hiddenLabel = "????";
        _visibleLabel = PhotonNetwork.CurrentRoom != null ? PhotonNetwork.CurrentRoom.Name : "";

        // A label without an assigned text uses its own TMP_Text and gets a prefix on both
        // strings.
        if (_code == null)
        {
            _code = GetComponent<TMP_Text>();
            _hiddenLabel = "Room Code: " + _hiddenLabel;
            _visibleLabel = "Room Code: " + _visibleLabel;
        }

        UpdateDisplay();

        _roomLabelClickedCallbacks += UpdateDisplay;
    }

    private void OnDestroy()
    {
        _roomLabelClickedCallbacks -= UpdateDisplay;
    }

    private void Update()
    {
        if (InputDeviceManager.Input.GetButtonDown(RewiredConsts.Action.ToggleHideRoomCode))
        {
            var now = Time.time;
            // Every label polls the same button, so several can see it pressed in one frame, and
            // the shared static timestamp lets only the first one toggle. Example: with three
            // labels at Time.time 12.50, the first stores 12.50 and the others get a difference of
            // 0, which is under 0.03, so they return.
            if (Mathf.Abs(now - _lastButtonToggle) < 0.03)
            {
                return; // Debouncing
            }
            _lastButtonToggle = now;
            ToggleHide();
        }
    }

    private void OnEnable()
    {
        // The room name after the prefix that Start gives the hidden label of a label that finds its own text;
        // such a label is first shown by Start, which runs after its first OnEnable.
        _visibleLabel = _hiddenLabel.Replace("????", "") + (PhotonNetwork.CurrentRoom != null ? PhotonNetwork.CurrentRoom.Name : "");
        if (_code != null)
        {
            UpdateDisplay();
        }
    }

    void UpdateDisplay()
    {
        bool hideEnabled = SaveDataManager.Instance.GetGameSettings().hideRoomCode;
        // The icon is active only while the setting is on. It takes the show sprite while the code
        // is masked and the hide sprite while the code is visible.
        if (_showHide != null)
        {
            _showHide.gameObject.SetActive(hideEnabled);
        }
        if (hideEnabled && _shouldHideRoomCodeIfEnabled)
        {
            _code.text = _hiddenLabel;
            if (_showHide != null)
            {
                _showHide.Show();
            }
        }
        else
        {
            _code.text = _visibleLabel;
            if (_showHide != null)
            {
                _showHide.Hide();
            }
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        ToggleHide();
    }

    private void ToggleHide()
    {
        if (!SaveDataManager.Instance.GetGameSettings().hideRoomCode)
        {
            return;
        }

        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect);
        _shouldHideRoomCodeIfEnabled = !_shouldHideRoomCodeIfEnabled;
        _roomLabelClickedCallbacks?.Invoke();
    }
}

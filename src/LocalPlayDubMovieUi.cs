/*
 * Text entry panel for a local-play dub. ReadyToSubmit opens a blank form, and the submit button
 * appears only when the text is not blank. Submitting sends the trimmed text to
 * LocalPlayGameManager and shows a waiting message.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LocalPlayDubMovieUi : MonoBehaviour
{
    [SerializeField] private TMP_InputField _dubInput;
    [SerializeField] private Button _submitButton;
    [SerializeField] private GameObject _waitingText;

    private bool _submitted = false;

    void Awake()
    {
        _submitButton.onClick.AddListener(SubmitDub);
    }

    void Update()
    {
        // This check runs every frame, so it overrides any other visibility set on the button.
        _submitButton.gameObject.SetActive(!_submitted && _dubInput.text.Trim() != "");
    }

    public void ReadyToSubmit()
    {
        _dubInput.text = "";
        _submitted = false;
        _dubInput.gameObject.SetActive(true);
        _submitButton.gameObject.SetActive(false);
        _waitingText.gameObject.SetActive(false);
        gameObject.SetActive(true);
    }

    private void SubmitDub()
    {
        _submitted = true;

        _dubInput.gameObject.SetActive(false);
        _submitButton.gameObject.SetActive(false);
        _waitingText.gameObject.SetActive(true);
        // The text is read here, before the field is cleared on the next line.
        LocalPlayGameManager.Instance.SubmitDub(_dubInput.text.Trim());
        _dubInput.text = "";
    }
}

/*
 * Plays the end-of-game reveal as one coroutine. ShowWinner runs a drum roll and voice line, then
 * scales in the winner's name card with confetti, clapping and a sting. When the negativeVo
 * setting is on, it then reuses the same card for the loser with a boo and a grayscale fade.
 * ShowWinner starts the smaller fade and scale coroutines, waiting on some and leaving others
 * running alongside. Each run first resets the shared card, labels and text, and it only moves
 * past the confetti once ConfettiComplete has been called.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using WaitTime = Yielders;
using TMPro;

public class RoundResultsWinner : MonoBehaviour
{
    [SerializeField]
    private Image _winnerLabel;

    [SerializeField]
    private Image _loserLabel;

    [SerializeField]
    private RectTransform _winnerCard;

    [SerializeField]
    private Image _ticket;

    [SerializeField]
    private TMP_Text _winnerNameText;

    [SerializeField]
    private Animator _confettiAnimator;

    private bool _confettiComplete;

    void Awake()
    {
        // Auto-sizing up to 150 inside a fixed 700 by 200 box lets the font shrink for long player
        // names.
        _winnerNameText.enableAutoSizing = true;
        _winnerNameText.fontSizeMax = 150f;
        _winnerNameText.GetComponent<RectTransform>().sizeDelta = new Vector2(700, 200);
    }

    public IEnumerator ShowWinner(LeaderboardEntry winner, LeaderboardEntry loser)
    {
        Singleton<WtdPostProcessingCamera>.Instance.Reset();

        _confettiAnimator.SetTrigger("Reset");
        _confettiAnimator.gameObject.SetActive(false);

        _winnerCard.localScale = Vector3.zero;

        _winnerNameText.SetAlpha(1);
        _winnerNameText.text = winner.player.name + "!";

        _winnerLabel.SetAlpha(0);
        _loserLabel.SetAlpha(0);

        gameObject.SetActive(true);

        StartCoroutine(FadeOnLabel(_winnerLabel));
        var drumRoll = AudioManager.Instance.PlayDrumRollSting();
        yield return WaitTime.Get(0.2f);

        yield return StartCoroutine(AudioManager.Instance.PlayAudioClipAndWait(AudioManager.Instance.GetDrumRollVoClip()));
        yield return WaitTime.Get(2.0f);

        drumRoll.Stop();
        Destroy(drumRoll);

        LocalPlayWebGameManager.RaiseEvent(LocalPlayWebGameManager.LocalPlayEventType.GameOverWinner, winner.userId);

		AudioSource clapping = AudioManager.Instance.PlaySfx(AudioManager.Instance.crowdClap);

        var winnerSting = AudioManager.Instance.PlayWinnerSting();

        // Cleared before the confetti starts, so a flag left true by an earlier reveal can't end
        // the wait below at once.
        _confettiComplete = false;
        _confettiAnimator.gameObject.SetActive(true);
        _confettiAnimator.SetTrigger("Reset");

        yield return StartCoroutine(ShowCard());

        // Waits on the sting's playback position rather than elapsed time, so the winner voice
        // line starts 3.5 seconds into that clip.
        while (winnerSting.time < 3.5f)
        {
            yield return null;
        }

        yield return StartCoroutine(AudioManager.Instance.PlayAudioClipAndWait(AudioManager.Instance.GetEndOfGameWinnerClip()));

		yield return WaitTime.Get(0.2f);

        yield return StartCoroutine(FadeAudio(clapping));

        // Blocks until ConfettiComplete is called; if it never is, this coroutine never finishes.
        while (!_confettiComplete)
        {
            yield return null;
        }

        yield return WaitTime.Get(0.1f);
        
        if (SaveDataManager.Instance.GetGameSettings().negativeVo)
        {
            yield return StartCoroutine(FadeOutWinner());

            yield return WaitTime.Get(0.4f);

            _winnerNameText.text = loser.player.name;

            StartCoroutine(FadeOnLabel(_loserLabel));

            // Started without waiting, so the card grows while the boo and loser sting begin.
            StartCoroutine(ShowCard());

            AudioManager.Instance.PlaySfx(AudioManager.Instance.crowdBoo);
            AudioManager.Instance.PlayLoserSting();

            yield return WaitTime.Get(0.2f);

            StartCoroutine(Grayscale());

            yield return WaitTime.Get(2f);
            yield return StartCoroutine(AudioManager.Instance.PlayAudioClipAndWait(AudioManager.Instance.GetEndOfGameLoserClip()));
        }

        yield return WaitTime.Get(1);
    }

    /// <summary>
    /// Lowers volume from 1 to 0 over time seconds; with the default 0.5, a frame at 0.25 seconds
    /// gives 0.5. If setting the volume throws, the fade simply ends.
    /// </summary>
    IEnumerator FadeAudio(AudioSource source, float time = 0.5f)
    {
        float elapsed = 0;
        while (elapsed <= time)
        {
            elapsed += Time.deltaTime;
            try
            {
                source.volume = Mathf.Lerp(1, 0, elapsed / time);
            }
            catch (System.Exception)
            {
                yield break;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Moves post-processing saturation from 0 to -100 over 0.2 seconds, giving -50 at 0.1 seconds;
    /// Mathf.Lerp clamps, so the last frame lands exactly on -100.
    /// </summary>
    IEnumerator Grayscale()
    {
        float elapsed = 0;
        float time = 0.2f;
        while (elapsed <= time)
        {
            elapsed += Time.deltaTime;
            Singleton<WtdPostProcessingCamera>.Instance.SetSaturation(Mathf.Lerp(0f, -100, elapsed / time));
            yield return null;
        }
    }

    /// <summary>
    /// Only sets the flag that ShowWinner polls, releasing its wait on the confetti.
    /// </summary>
    public void ConfettiComplete()
    {
        _confettiComplete = true;
    }

    /// <summary>
    /// Restores ticket and name alpha first, because FadeOutWinner leaves them at zero, then scales
    /// the card from 0 to 1 over 0.3 seconds, reaching half size at 0.15.
    /// </summary>
    IEnumerator ShowCard()
    {
        _ticket.SetAlpha(1);

        _winnerNameText.SetAlpha(1);

        _winnerCard.localScale = Vector3.zero;

        float elapsed = 0;
        float totalTime = 0.3f;
        while (elapsed <= totalTime)
        {
            elapsed += Time.deltaTime;

            _winnerCard.localScale = Vector2.Lerp(Vector2.zero, Vector2.one, elapsed / totalTime);
            yield return null;
        }
    }

    /// <summary>
    /// Alpha is zeroed before activating, so the label never shows a frame at full opacity; it then
    /// rises to 1 over 0.3 seconds.
    /// </summary>
    IEnumerator FadeOnLabel(Image label)
    {
        label.SetAlpha(0);
        label.gameObject.SetActive(true);

        float elapsed = 0;
        float totalTime = 0.3f;
        while (elapsed <= totalTime)
        {
            elapsed += Time.deltaTime;

            label.SetAlpha(Mathf.Lerp(0, 1, elapsed / totalTime));

            yield return null;
        }
    }

    IEnumerator FadeOutWinner()
    {
        float elapsed = 0;
        float totalTime = 0.1f;
        while (elapsed <= totalTime)
        {
            elapsed += Time.deltaTime;

            float alpha = Mathf.Lerp(1, 0, elapsed / totalTime);

            _winnerLabel.SetAlpha(alpha);
            _ticket.SetAlpha(alpha);
            _winnerNameText.SetAlpha(alpha);


            yield return null;
        }
    }

    /// <summary>
    /// Builds a new list each call with the loser label, name text and ticket; the winner label is
    /// not included.
    /// </summary>
    public System.Collections.Generic.List<Graphic> GetEndOfGameFaders()
    {
        var result = new System.Collections.Generic.List<Graphic>();

        result.Add(_loserLabel);
        result.Add(_winnerNameText);
        result.Add(_ticket);

        return result;
    }
}

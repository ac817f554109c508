/*
 * Holds one player-submitted dub line and turns it into an ordered playback list of spoken
 * segments and inline sound effects. The constructor trims the text and runs it through the
 * profanity filter, which yields a display string for screens and a back-end string for speech.
 * ParseSubmitted then scans the back-end string for sound-effect phrases, splitting it into
 * text-to-speech and clip entries and swapping each matched phrase for its display form. Identical
 * submissions from several players share one instance through AddPlayers. ToEventData sends only
 * the id, players and display text to the network.
 */
using System;
using System.Collections.Generic;
using Crosstales.RTVoice.Model.Enum;
using UnityEngine;

public class SubmittedDub
{
    public string id;
    public string dubText;
    public string displayText;
    public Gender? gender;
    public string languageCode;
    public string twitchVoteId;
    public bool moderatorRejected;
    public List<string> playerIDs = new List<string>();
    public List<DubPlaybackHelper> toPlayback = new List<DubPlaybackHelper>();

    public SubmittedDub(string id, string playerId, string submitted, Gender? gender, string languageCode = null)
    {
        // A blank or null id gets a fresh GUID string, so every dub has a usable key.
        this.id = string.IsNullOrWhiteSpace(id) ? System.Guid.NewGuid().ToString() : id;
        this.gender = gender;
        this.languageCode = string.IsNullOrWhiteSpace(languageCode)
            ? WtdTtsManager.GetDefaultLanguage()
            : languageCode;
        playerIDs.Add(playerId);
        // The submitted text must not be null, since Trim is called on it directly.
        dubText = submitted.Trim();
        try
        {
            // If reading the settings or filtering throws, the catch leaves the display text equal
            // to the unfiltered text.
            if (SaveDataManager.Instance.GetGameSettings().profanityFilterType.UseBadWordFilter())
            {
                (displayText, dubText) = Utils.ApplyBadWordFilter(dubText);
            }
            else
            {
                displayText = dubText;
            }
        }
        catch (Exception)
        {
            displayText = dubText;
        }

        // Runs after filtering because it reads and rewrites both dubText and displayText.
        ParseSubmitted();
    }

    public void AddPlayers(List<string> players)
    {
        for (var i = 0; i < players.Count; i++)
        {
            // Skips ids already present, so repeated merges never duplicate a player.
            if (!playerIDs.Contains(players[i])) playerIDs.Add(players[i]);
        }
    }

    public Dictionary<string, object> ToEventData()
    {
        var eventData = new Dictionary<string, object>();
        eventData.Add("id", id);
        eventData.Add("playerIDs", playerIDs.ToArray());
        // Only the display form is sent; dubText and the playback list stay local.
        eventData.Add("dub", displayText);
        return eventData;
    }

    /// <summary>
    /// Example with a phrase "ZAP" in the replacement list: "hi ZAP bye" gives a speech entry "hi
    /// ", an SFX entry, then a speech entry " bye".
    /// </summary>
    private void ParseSubmitted()
    {
        var replacements = AudioManager.Instance.GetReplacements();
        var sfxReplacementCount = 0;

        var currentWords = "";
        for (var i = 0; i < dubText.Length; i++)
        {
            var foundMatch = false;
            var text = dubText.Substring(i);

            // Once the cap is reached, the rest of the text is kept as plain words, so any further
            // phrases are spoken rather than played.
            if (WtdConstants.MAX_INLINE_SFX.HasValue &&
                sfxReplacementCount >= WtdConstants.MAX_INLINE_SFX.Value)
            {
                currentWords += text;
                break;
            }

            for (var j = 0; j < replacements.Count; j++)
            {
                var replacement = replacements[j];
                for (var k = 0; k < replacement.midSentenceReplacements.Count; k++)
                {
                    if (text.StartsWith(replacement.midSentenceReplacements[k],
                            StringComparison.CurrentCultureIgnoreCase))
                    {
                        foundMatch = true;
                        ++sfxReplacementCount;
                        if (currentWords.Trim().Length > 0)
                        {
                            toPlayback.Add(new DubPlaybackHelper(currentWords, gender, languageCode));
                            currentWords = "";
                        }

                        var origForDisplay =
                            text.Substring(0, replacement.midSentenceReplacements[k].Length);
                        // Replace changes every occurrence of the matched text in displayText,
                        // using the casing exactly as typed.
                        displayText =
                            displayText.Replace(origForDisplay, replacement.displayReplacement);
                        // Adds length minus one because the for loop's own increment moves past
                        // the last matched character.
                        i += replacement.midSentenceReplacements[k].Length - 1;
                        toPlayback.Add(
                            new DubPlaybackHelper(replacement.GetClip(), Achievement.INLINE_SFX));
                        break;
                    }
                }

                if (foundMatch) break;
            }

            if (!foundMatch)
            {
                currentWords += dubText[i];
            }
        }

        if (currentWords.Trim().Length > 0)
        {
            toPlayback.Add(new DubPlaybackHelper(currentWords, gender, languageCode));
        }

        // A blank or whitespace-only dub produces no entries above, so the whole text is queued as
        // one speech entry.
        if (toPlayback.Count > 0) return;
        toPlayback.Add(new DubPlaybackHelper(dubText, gender, languageCode));
    }
    
    /// <summary>
    /// One playback step: either a ready sound-effect clip, or speech whose clip is filled in
    /// later.
    /// </summary>
    public class DubPlaybackHelper {
        public AudioClip audioClip;
        public Gender? gender;
        public string dub;
        public Achievement? unlockedAchievement;
        public float? cutOffEndAmount;
        public bool isSfx;
            
        private string languageCode;

        public DubPlaybackHelper(AudioClip clip, Achievement? unlockedAchievement = null)
        {
            audioClip = clip;
            this.unlockedAchievement = unlockedAchievement;
            isSfx = true;
        }
        
        /// <summary>
        /// Speech generation starts immediately; audioClip stays null until the callback fires, so
        /// players of this entry must wait for it.
        /// </summary>
        public DubPlaybackHelper(string dub, Gender? gender = null, string languageCode = null)
        {
            this.languageCode = string.IsNullOrWhiteSpace(languageCode)
                ? WtdTtsManager.GetDefaultLanguage()
                : languageCode;
            
            this.dub = dub;
            this.gender = gender;
            cutOffEndAmount = WtdTtsManager.Instance.GetTtsEndOfClipCutOffTime(languageCode);
            WtdTtsManager.Instance.GenerateAudioClip(dub, gender,
                (clip) => { UpdateAudioClip(clip); }, languageCode);
        }

        private void UpdateAudioClip(AudioClip clip)
        {
            audioClip = clip;
        }
    }
}

/*
 * Binds the gameplay sub-menu's selectors and toggles to the saved game settings. Awake registers
 * a handler on each control and sets the on-state text of two toggles. OnEnable, which runs each
 * time the menu is shown, rebuilds the numeric option lists and selects the stored values. Each
 * handler only writes the new value into the in-memory settings; saving happens when OptionsMenu
 * leaves the sub-menu.
 */
using System.Collections.Generic;
using UnityEngine;

public class OptionsMenuGameplay : OptionsSubMenu
{
    [SerializeField]
    private MenuOptionMultiSelect _roundLength;
    
    [SerializeField]
    private MenuOptionMultiSelect _dubInputTime;
    
    [SerializeField]
    private MenuOptionMultiSelect _voteTime;
    
    [SerializeField]
    private MenuOptionMultiSelect _badWordFilterToggle;
    
    [SerializeField]
    private MenuButtonToggle _negativeAnnouncerVo;
    
    [SerializeField]
    private MenuButtonToggle _repeatClip;

    [SerializeField]
    private MenuButtonToggle _delayBetweenPlayback;
    
    [SerializeField]
    private MenuButtonToggle _rankedVoting;
    
    [SerializeField]
    private MenuButtonToggle _progressiveScoring;

    protected override void Awake()
    {
        base.Awake();
        
        _badWordFilterToggle.SetOnValueChanged(BadWordFilterValueChanged);
        _roundLength.SetOnValueChanged(RoundLengthValueChanged);
        _negativeAnnouncerVo.SetOnValueChanged(NegativeVoChanged);
        _dubInputTime.SetOnValueChanged(EnterDubTimeValueChanged);
        _voteTime.SetOnValueChanged(VoteTimeValueChanged);
        _repeatClip.SetOnValueChanged(RepeatClipValueChange);
        _delayBetweenPlayback.SetOnValueChanged(DelayBetweenDubsValueChange);
        _rankedVoting.SetOnValueChanged(RankedVotingValueChange);
        _progressiveScoring.SetOnValueChanged(ProgressiveScoringValueChange);
        
        // Sets the text these two toggles show in their on state.
        _repeatClip.SetOnText("2x");
        _delayBetweenPlayback.SetOnText("2s");
    }

    void OnEnable()
    {
        SaveDataGameSettings settings = SaveDataManager.Instance.GetGameSettings();
        
        SetRoundLengthValues(settings.numberOfRounds);
        // Dub input choices are 30, 45, 60, 75, 90, 105 and 120; vote choices are 15, 30, 45 and
        // 60.
        SetInputTimeValues(_dubInputTime, settings.enterDubTime, 30, 120, 15);
        SetInputTimeValues(_voteTime, settings.voteTime, 15, 60, 15);

        List<(object, string)> optsFilter = new List<(object, string)>();
        optsFilter.Add((ProfanityFilterType.None, "NONE"));
        optsFilter.Add((ProfanityFilterType.Moderate, "SOME"));
        optsFilter.Add((ProfanityFilterType.Strict, "ALL"));
        // The index is the enum's numeric value, so the list must stay in the order of the enum's
        // values for the selection to line up.
        _badWordFilterToggle.SetOptions(optsFilter, (int)settings.profanityFilterType);
        
        _negativeAnnouncerVo.SetValue(settings.negativeVo);
        _delayBetweenPlayback.SetValue(settings.delayBetweenDubs);
        _repeatClip.SetValue(settings.repeatClip);
        _rankedVoting.SetValue(settings.allowRankedVoting);
        _progressiveScoring.SetValue(settings.progressiveScoring);
    }

    /// <summary>
    /// Offers 3 to 10 rounds, which is 8 options, at index count - 3; for example, 5 rounds gives
    /// index 2. A stored count outside that range selects 3.
    /// </summary>
    private void SetRoundLengthValues(int currentValue)
    {
        List<(object, string)> options = new List<(object, string)>();

        int indexToSet = 0;
        for (int i = 3; i <= 10; i++)
        {
            options.Add((i, i.ToString()));

            if (currentValue == i)
            {
                indexToSet = options.Count - 1;
            }
        }
        
        _roundLength.SetOptions(options, indexToSet);
    }

    private void SetupBadWordFilterValues()
    {
    }

    /// <summary>
    /// Steps from min by increments and includes max only if it falls on a step. A current value
    /// off the grid, e.g. 50 with 30..120 step 15, falls back to index 0, the minimum. increments
    /// must be positive for the loop to end.
    /// </summary>
    private void SetInputTimeValues(MenuOptionMultiSelect option, int currentValue, int min, int max, int increments = 15)
    {
        List<(object, string)> options = new List<(object, string)>();

        int indexToSet = 0;
        for (int i = min; i <= max; i += increments)
        {
            options.Add((i, i.ToString()));

            if (currentValue == i)
            {
                indexToSet = options.Count - 1;
            }
        }

        option.SetOptions(options, indexToSet);
    }
    
    private void BadWordFilterValueChanged(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().badWordFilter = value;
    }

    private void NegativeVoChanged(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().negativeVo = value;
    }
    
    /// <summary>
    /// Unboxes the int placed in the option list by SetRoundLengthValues.
    /// </summary>
    private void RoundLengthValueChanged(object value)
    {
        SaveDataManager.Instance.GetGameSettings().numberOfRounds = (int)value;
    }

    private void EnterDubTimeValueChanged(object value)
    {
        SaveDataManager.Instance.GetGameSettings().enterDubTime = (int)value;
    }

    private void VoteTimeValueChanged(object value)
    {
        SaveDataManager.Instance.GetGameSettings().voteTime = (int)value;
    }
    
    private void RepeatClipValueChange(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().repeatClip = value;
    }

    private void DelayBetweenDubsValueChange(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().delayBetweenDubs = value;
    }
    
    private void RankedVotingValueChange(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().allowRankedVoting = value;
    }
    
    private void ProgressiveScoringValueChange(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().progressiveScoring = value;
    }

    private void BadWordFilterValueChanged(object value)
    {
        // The option values are the ProfanityFilterType entries added in OnEnable, so the unboxing
        // cast to the enum matches them.
        SaveDataManager.Instance.GetGameSettings().profanityFilterType = (ProfanityFilterType)value;
    }
}

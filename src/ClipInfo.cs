/*
 * Value type describing a speech clip: its start time, an optional end time and an RT-Voice
 * gender.
 */
using System;
using Crosstales.RTVoice.Model;
using Crosstales.RTVoice.Model.Enum;
using Crosstales.RTVoice.Model.Event;
using UnityEngine;
using UnityEngine.Events; 
using Crosstales.RTVoice.Model.Wrapper;

public struct ClipInfo
{
    public float startTime;
    /// <summary>
    /// Nullable, so a missing end time stays distinct from zero.
    /// </summary>
    public float? endTime;
    public Crosstales.RTVoice.Model.Enum.Gender gender;
}

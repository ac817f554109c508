/*
 * Logs the display-filtered form of each configured string, first under the Moderate profanity
 * filter and then under Strict. Each filter reset is followed by a short wait before the strings
 * are filtered. Item1 of the filter's result is the display text.
 */
using System.Collections;
using UnityEngine;

public class CensorshipTest : MonoBehaviour
{
    public string[] text;
    
    private void Start()
    {
        StartCoroutine(Init());
    }

    private IEnumerator Init()
    {
        yield return Yielders.Get(.1f);
        Singleton<ProfanityFilterManager>.Instance.ResetFilterType(ProfanityFilterType.Strict);
        yield return Yielders.Get(.1f);
        StartCoroutine(DelayFilter());
    }

    private IEnumerator DelayFilter()
    {
        Debug.Log("MODERATE");
        Singleton<ProfanityFilterManager>.Instance.ResetFilterType(ProfanityFilterType.Moderate);
        yield return Yielders.Get(.1f);
        OutputFilters();
        
        Debug.Log("STRICT");
        Singleton<ProfanityFilterManager>.Instance.ResetFilterType(ProfanityFilterType.Strict);
        yield return Yielders.Get(.1f);
        OutputFilters();
    }

    private void OutputFilters()
    {
        foreach (var str in text)
        {
            Debug.Log(str + " - " + Utils.ApplyBadWordFilter(str).Item1);
        }
        
        Debug.Log("");
    }
}

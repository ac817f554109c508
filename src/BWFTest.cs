/*
 * Fills the input with words that contain likely filter terms inside longer words, so that Submit
 * can log the original next to the filtered display text.
 */
using TMPro;
using UnityEngine;

public class BwfTest : MonoBehaviour
{
    [SerializeField] private TMP_InputField _input;
    
    private void Start()
    {
        _input.text = "simple. simp. incel. incelebration. virgin. virginal. homosexual. sex. ass. asshole. assinine.";
    }

    public void Submit()
    {
        var (displayText, backEndText) = Utils.ApplyBadWordFilter(_input.text);
        
        Debug.Log(_input.text);
        Debug.Log(displayText);
    }
}

/*
 * Loads the SRT subtitle file matching a movie file name from StreamingAssets/Subtitles and serves
 * its blocks in time order. Load parses the text into SubtitleBlocks with a three-state machine.
 * LoadFile keeps an untouched copy in _originalSubtitles, while _subtitles is a working queue that
 * GetForTime, GetNextSubtitle and RemoveCurrentSubtitle consume from the front. ResetToOriginal
 * refills the queue from that copy, and GetScript and GetScriptHtml render the copy as a
 * screenplay. SubtitleBlock splits off an optional speaker prefix and strips bracketed tags,
 * marking any tagged block as a dub line with a gender.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Globalization;
using Crosstales.RTVoice.Model.Enum;
using UnityEngine;
using System.IO;

public class SRTParser
{
    /// <summary>
    /// Only _subtitles shrinks as playback advances; _originalSubtitles keeps every parsed block
    /// for scripts and resets.
    /// </summary>
    private List<SubtitleBlock> _originalSubtitles;
    private List<SubtitleBlock> _subtitles;
    private string _filename;
    private int _currentIndex;
    private float _lastSubtitleTime;

    public SRTParser(string movieFilename)
    {
        // Only the ".mp4" part is replaced, so "clip.mp4" looks for "clip.srt"; other extensions
        // are kept as they are.
        _filename = movieFilename.Replace(".mp4", ".srt");
        LoadFile();
    }

    /// <summary>
    /// Reloads the file, then drops blocks from the front until the count matches what was left
    /// before. With a 40-block file and 12 left, 28 are removed, so playback resumes at the same
    /// position when both files have the same block count. _originalSubtitles is reset to the full
    /// new list.
    /// </summary>
    public void LanguageChanged()
    {
        var previousSubtitleCount = _subtitles.Count;

        LoadFile();

        while (_subtitles.Count > previousSubtitleCount)
        {
            _subtitles.RemoveAt(0);
        }
    }

    private void LoadFile()
    {
        var srtFileName = Application.streamingAssetsPath + Path.DirectorySeparatorChar + "Subtitles" +
                          Path.DirectorySeparatorChar + _filename;

        // A missing or unreadable file is only logged. _subtitles then keeps its earlier value,
        // which is null on the first load, so callers should check HasSubtitles before the queue
        // methods that read _subtitles.Count directly.
        try
        {
            Load(File.ReadAllText(srtFileName));
        }
        catch(Exception e)
        {
            Debug.LogError(e);
        }

        if (_subtitles == null)
        {
            _originalSubtitles = null;
        }
        else
        {
            // A separate list, so removals from _subtitles leave this copy whole; the blocks
            // themselves are shared, and they have no setters.
            _originalSubtitles = new List<SubtitleBlock>(_subtitles);
        }
    }

    public void ResetToOriginal()
    {
        if (_originalSubtitles == null)
        {
            _subtitles = null;
        }
        else
        {
            _subtitles = new List<SubtitleBlock>(_originalSubtitles);
        }
    }

    /// <summary>
    /// Searches only the remaining queue, so a dub block that has already been consumed is not
    /// returned.
    /// </summary>
    public SubtitleBlock GetDubBlock()
    {
        if (_subtitles != null)
        {
            for (var i = 0; i < _subtitles.Count; i++)
            {
                if (_subtitles[i].IsForDub)
                {
                    return _subtitles[i];
                }
            }
        }

        return null;
    }

    public bool HasSubtitles()
    {
        return _subtitles != null && _subtitles.Count > 0;
    }

    private void Load(string text)
    {
        // Splits on \n first. If that yields a single line it tries \r, then Environment.NewLine.
        // For \r\n files the \n split leaves a trailing \r on each line, which the Replace inside
        // the loop removes.
        var lines = text.Split(new[] { "\n" }, StringSplitOptions.None);
        if (lines.Length <= 1)
        {
            lines = text.Split(new[] { "\r" }, StringSplitOptions.None);
        }
        if (lines.Length <= 1)
        {
            lines = text.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
        }

        var readState = eReadState.Index;

        _subtitles = new List<SubtitleBlock>();
        var index = 0;
        var from = 0.0;
        var to = 0.0;
        var currentLines = "";

        for (var i = 0; i < lines.Length; i++)
        {
            var line = lines[i].Replace("\r", "").Replace("\n", "");

            switch (readState)
            {
                // Any line that does not parse as a number is skipped, which also passes over
                // blank lines between blocks. The number is floored, so "12" gives index 12.
                case eReadState.Index:
                    {
                        if (!float.TryParse(line, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture,
                            out var number))
                        {
                            continue;
                        }
                        index = Mathf.FloorToInt(number);
                        readState = eReadState.Time;
                        break;
                    }
                case eReadState.Time:
                    {
                        // Commas become dots, so "00:01:02,500" parses as a TimeSpan of 62.5 s. A
                        // malformed timing line is skipped, and the next lines are still tried as
                        // timing.
                        line = line.Replace(',', '.');
                        var times = line.Split(new[] { "-->" }, StringSplitOptions.RemoveEmptyEntries);
                        if (times.Length != 2 ||
                            !TimeSpan.TryParse(times[0].Trim(), out var startTimeSpan) ||
                            !TimeSpan.TryParse(times[1].Trim(), out var endTimeSpan))
                        {
                            continue;
                        }

                        from = startTimeSpan.TotalSeconds;
                        to = endTimeSpan.TotalSeconds;

                        readState = eReadState.Text;
                        break;
                    }
                // Text lines are joined with \n until a blank line or the last line of the file
                // ends the block. For example, "Bob: Hi" followed by "there" gives "Bob:
                // Hi\nthere". A block whose text is empty after trimming is dropped.
                case eReadState.Text:
                    {
                        if (!string.IsNullOrEmpty(currentLines))
                        {
                            currentLines += "\n";
                        }

                        currentLines += line;
                        if (string.IsNullOrEmpty(line) || (i == lines.Length - 1))
                        {
                            currentLines = currentLines.Trim();
                            if (currentLines.Length > 0)
                            {
                                _subtitles.Add(new SubtitleBlock(index, from, to, currentLines.Trim()));
                            }
                            currentLines = string.Empty;
                            readState = eReadState.Index;
                        }
                        break;
                    }
            }
        }
    }

    /// <summary>
    /// Looks only at the head of the queue, and removes at most one expired block per call. With
    /// the head at 2.0–4.0, time 1.5 returns Blank and 3.0 returns the head. At 4.0 the head is
    /// removed and the next block is returned, or Blank if it starts later. A jump past several
    /// blocks catches up over several calls.
    /// </summary>
    public SubtitleBlock GetForTime(float time)
    {
        _lastSubtitleTime = time;

        if (_subtitles.Count > 0)
        {
            var currentLine = _subtitles[0];
            if (time >= currentLine.To)
            {
                _subtitles.RemoveAt(0);
                if (_subtitles.Count == 0)
                {
                    return null;
                }
                currentLine = _subtitles[0];
            }

            if (currentLine.From > time)
            {
                return SubtitleBlock.Blank;
            }

            return currentLine;
        }

        return null;
    }

    public bool NoMoreSubtitles()
    {
        return _subtitles.Count == 0;
    }

    /// <summary>
    /// Uses the queue as GetForTime leaves it. On Blank the head has not started yet, so it is the
    /// next block; otherwise the head is current and the next block is at index 1. It returns null
    /// whenever fewer than two blocks remain.
    /// </summary>
    public SubtitleBlock GetNextAfterTime(float time)
    {
        var currentLine = GetForTime(time);
        if (currentLine == null)
        {
            return null;
        }

        if (_subtitles.Count <= 1)
        {
            return null;
        }

        return currentLine == SubtitleBlock.Blank ? _subtitles[0] : _subtitles[1];
    }

    public void RemoveCurrentSubtitle()
    {
        if (_subtitles.Count == 0)
        {
            return;
        }

        _subtitles.RemoveAt(0);
    }

    /// <summary>
    /// Removes and returns the head, unlike GetFirstSubtitle, which only peeks.
    /// </summary>
    public SubtitleBlock GetNextSubtitle()
    {
        if (_subtitles.Count == 0)
        {
            return null;
        }

        var block = _subtitles[0];
        _subtitles.RemoveAt(0);
        return block;
    }

    public SubtitleBlock GetFirstSubtitle()
    {
        if (_subtitles.Count == 0)
        {
            return null;
        }

        return _subtitles[0];
    }

    /// <summary>
    /// Renders the original blocks as rich text with align tags. Consecutive blocks from one
    /// speaker are joined with spaces under a single centered, upper-case name; a new speaker
    /// flushes the previous paragraph followed by a blank line. Dub blocks show "[Audio faltante]"
    /// in place of their text.
    /// </summary>
    public string GetScript()
    {
        if (_originalSubtitles == null || _originalSubtitles.Count == 0)
        {
            return "";
        }

        var scriptText = "";
        var currentCharacter = (string)null;

        var currentLine = "";
        for (var i = 0; i < _originalSubtitles.Count; i++)
        {
            currentLine = currentLine.Trim();

            var subtitleBlock = _originalSubtitles[i];
            var subtitleText = subtitleBlock.IsForDub ? "[Audio faltante]" : subtitleBlock.Text;

            if (subtitleBlock.Speaker != null)
            {
                if (subtitleBlock.Speaker != currentCharacter)
                {
                    if (!string.IsNullOrWhiteSpace(currentLine))
                    {
                        scriptText += currentLine + "\n\n";
                    }

                    currentLine = "<align=\"center\">" + subtitleBlock.Speaker.ToUpper() + "</align>\n";
                    currentLine += "<align=\"left\">" + subtitleText;
                    currentCharacter = subtitleBlock.Speaker;
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(currentLine))
                    {
                        currentLine = currentLine + " ";
                    }
                    currentLine = currentLine + subtitleText;
                }
            }
            else
            {
                // A speakerless line wrapped in parentheses is written out at once as a centered
                // paragraph, and the current speaker is reset so the next spoken line gets a new
                // heading. One that starts with "(" but does not end with ")" opens an untagged
                // paragraph that later text joins.
                if (subtitleBlock.Text.StartsWith("("))
                {
                    if (!string.IsNullOrEmpty(currentLine))
                    {
                        scriptText += currentLine + "\n\n";
                    }
                    bool center = subtitleBlock.Text.EndsWith(")");

                    currentLine = "";
                    if (center)
                        currentLine += "<align=\"center\">";

                    currentLine += subtitleText;

                    if (center)
                    {
                        scriptText += (currentLine + "\n\n");
                        currentLine = "";
                        currentCharacter = null;
                    }
                }
                else
                {
                    // Other speakerless text continues the open paragraph, or starts a
                    // left-aligned one when none is open.
                    if (!string.IsNullOrWhiteSpace(currentLine))
                    {
                        currentLine = currentLine + " ";
                    }
                    else
                    {
                        currentLine = "<align=left>";
                    }
                    currentLine = currentLine + subtitleText;
                }
            }
        }

        if (!string.IsNullOrEmpty(currentLine))
        {
            scriptText += currentLine + "\n";
        }

        return scriptText;
    }

    /// <summary>
    /// Groups blocks exactly as GetScript does, but emits p elements with the classes
    /// character-name, dialog and scene-description instead of align tags, closing each paragraph
    /// with &lt;/p&gt; when it is flushed.
    /// </summary>
    public string GetScriptHtml()
    {
        if (_originalSubtitles == null || _originalSubtitles.Count == 0)
        {
            return "";
        }

        var scriptText = "";
        var currentCharacter = (string) null;

        var currentLine = "";
        for (var i = 0; i < _originalSubtitles.Count; i++)
        {
            currentLine = currentLine.Trim();
            
            var subtitleBlock = _originalSubtitles[i];
            var subtitleText = subtitleBlock.IsForDub ? "[Audio faltante]" : subtitleBlock.Text;

            if (subtitleBlock.Speaker != null)
            {
                if (subtitleBlock.Speaker != currentCharacter)
                {
                    if (!string.IsNullOrWhiteSpace(currentLine))
                    {
                        scriptText += currentLine + "</p>";
                    }

                    currentLine = "<p class=\"character-name\">" + subtitleBlock.Speaker.ToUpper() + "</p>";
                    currentLine += "<p class=\"dialog\">" + subtitleText;
                    currentCharacter = subtitleBlock.Speaker;
                } else {
                    if (!string.IsNullOrWhiteSpace(currentLine))
                    {
                        currentLine = currentLine + " ";
                    }
                    currentLine = currentLine + subtitleText;
                }
            } else {
                if (subtitleBlock.Text.StartsWith("("))
                {
                    if (!string.IsNullOrEmpty(currentLine))
                    {
                        scriptText += currentLine + "</p>";
                    }
                    bool parentheticals = subtitleBlock.Text.EndsWith(")");

                    currentLine = "";
                    if (parentheticals)
                        currentLine += "<p class=\"scene-description\">";

                    currentLine += subtitleText;
                    
                    if (parentheticals)
                    {
                        scriptText += (currentLine + "</p>");
                        currentLine = "";
                        currentCharacter = null;
                    }
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(currentLine))
                    {
                        currentLine = currentLine + " ";
                    } else
                    {
                        currentLine = "<p class=\"dialog\">";
                    }
                    currentLine = currentLine + subtitleText;
                }
            }
        }

        if (!string.IsNullOrEmpty(currentLine))
        {
            scriptText += currentLine + "</p>";
        }

        return scriptText;
    }

    private enum eReadState
    {
        Index,
        Time,
        Text
    }
}

public class SubtitleBlock
{
    /// <summary>
    /// Non-greedy, so each bracketed tag matches on its own; "[dub_female] Hello" yields the tag
    /// "[dub_female]" and the text "Hello".
    /// </summary>
    private const string regexPattern = @"\[(.*?)\]";

    private static SubtitleBlock _blank;

    /// <summary>
    /// One shared instance, created on first use; GetNextAfterTime recognises it by reference.
    /// </summary>
    public static SubtitleBlock Blank => _blank ?? (_blank = new SubtitleBlock(0, 0.0, 0.0, string.Empty));

    public int Index { get; }
    public double Length { get; }
    public double From { get; }
    public double To { get; }
    public double EndTime => To;
    public string Text { get; }
    public string Speaker { get; }
    public bool IsForDub { get; }
    public Gender Gender { get; }

    public SubtitleBlock(int index, double from, double to, string text)
    {
        Index = index;
        From = from;
        To = to;
        Length = to - @from;

        // Splits at the first colon only, so "Ann: at 5:30" gives speaker "Ann" and text "at
        // 5:30".
        if (text.Contains(":"))
        {
            var split = text.Split(new[] { ':' }, 2);
            Speaker = split[0].Trim();
            Text = split[1].Trim();
        }
        else
        {
            Text = text.Trim();
        }

        // Gender defaults to male. Any bracketed tag marks the block as a dub, even one not listed
        // below, and each tag is removed from the text. Among several recognised tags, the last
        // one sets the gender.
        Gender = Gender.MALE;

        foreach (Match match in Regex.Matches(Text, regexPattern))
        {
            IsForDub = true;
            Text = Text.Replace(match.Value, "").Trim();
            switch (match.Value.Replace("[", "").Replace("]", "").ToLower())
            {
                case "dub_female":
                case "female_dub":
                    Gender = Gender.FEMALE;
                    break;
                case "dub_male":
                case "male_dub":
                    Gender = Gender.MALE;
                    break;
            }
        }
    }
}

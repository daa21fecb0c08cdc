/*
 * Plays a fixed, timed sequence of text lines on a TextSubliminal display. ScriptLines holds each
 * line's text and duration. Start shows the first line, and Update adds up elapsed time and moves
 * to the next line once the current one's time is exceeded. Each line goes through SetupTextLine,
 * which fits its fade timing into the line's duration and makes it appear. Advancing stops at the
 * last line, so that line is shown and then left on screen.
 */
using DG.Tweening;
using UnityEngine;

public class HypnoScriptManagerRetro1 : MonoBehaviour
{
    public TextSubliminal HypnoText;

    /// <summary>
    /// Seconds elapsed since the current line was shown. It is reset to zero on each advance, so
    /// any overshoot past StayTime is dropped rather than carried into the next line.
    /// </summary>
    float timer;
    ScriptLine currentLine;
    /// <summary>
    /// Index into ScriptLines of the line on screen; it starts at 0 and only increases.
    /// </summary>
    int currentLineIndex;
    /// <summary>
    /// Each entry is a duration in seconds and a text, and array order is playback order. Entries
    /// with an empty string act as pauses that show blank text for their duration.
    /// </summary>
    ScriptLine[] ScriptLines =
    {
        new ScriptLine(5.0f, string.Empty)
        , new ScriptLine(2.0f, "Hello")
        , new ScriptLine(5.0f, string.Empty)
        , new ScriptLine(2.0f, "Breathe")
        , new ScriptLine(1.0f, "and")
        , new ScriptLine(2.0f, "Relax")
        , new ScriptLine(2.0f, string.Empty)
        , new ScriptLine(3.0f, "Breathe and Relax")
        , new ScriptLine(2.0f, string.Empty)
        , new ScriptLine(2.0f, "Breathe")
        , new ScriptLine(1.0f, "and")
        , new ScriptLine(2.0f, "Relax")
        , new ScriptLine(5.0f, string.Empty)
        , new ScriptLine(2.0f, "Your Mind")
        , new ScriptLine(2.0f, "becomes Quiet")
        , new ScriptLine(5.0f, string.Empty)
        , new ScriptLine(2.0f, "no thoughts")
        , new ScriptLine(5.0f, string.Empty)
        , new ScriptLine(2.0f, "no worries")
        , new ScriptLine(5.0f, string.Empty)
        , new ScriptLine(2.0f, "just silent")
        , new ScriptLine(1.0f, string.Empty)
        , new ScriptLine(2.0f, "and calm")
        , new ScriptLine(5.0f, string.Empty)
        , new ScriptLine(5.0f, "Feels so Good")
        , new ScriptLine(5.0f, string.Empty)
        , new ScriptLine(3.0f, "feeling Deep")
        , new ScriptLine(2.0f, string.Empty)
        , new ScriptLine(3.0f, "Deeper!")
        , new ScriptLine(5.0f, string.Empty)
        , new ScriptLine(3.0f, "so Good")
        , new ScriptLine(2.0f, "to obey")
        , new ScriptLine(5.0f, string.Empty)
        , new ScriptLine(2.0f, "mindless")
        , new ScriptLine(5.0f, string.Empty)
        , new ScriptLine(3.0f, "Deeper!")
        , new ScriptLine(5.0f, string.Empty)
        , new ScriptLine(5.0f, "free")
        , new ScriptLine(5.0f, string.Empty)
        , new ScriptLine(3.0f, "Deeper!")
        , new ScriptLine(3.0f, "Relax!")
        , new ScriptLine(3.0f, "Obey!")
        , new ScriptLine(3.0f, string.Empty)
        , new ScriptLine(2.0f, "Deeper!")
        , new ScriptLine(2.0f, "Relax!")
        , new ScriptLine(2.0f, "Obey!")
        , new ScriptLine(2.0f, string.Empty)
        , new ScriptLine(1.0f, "Deeper!")
        , new ScriptLine(1.0f, "Relax!")
        , new ScriptLine(1.0f, "Obey!")
        , new ScriptLine(5.0f, string.Empty)
        , new ScriptLine(3.0f, "Feels so Good")
        , new ScriptLine(5.0f, string.Empty)
        , new ScriptLine(2.0f, "That's right")
        , new ScriptLine(5.0f, string.Empty)
        , new ScriptLine(5.0f, "Deeper!")
        , new ScriptLine(5.0f, "Relax!")
        , new ScriptLine(5.0f, "Obey!")
        , new ScriptLine(5.0f, string.Empty)
        , new ScriptLine(3.0f, "You Want")
        , new ScriptLine(3.0f, "to give feedback")
        , new ScriptLine(5.0f, string.Empty)
        , new ScriptLine(3.0f, "You Need")
        , new ScriptLine(3.0f, "to give feedback")
        , new ScriptLine(5.0f, string.Empty)
        , new ScriptLine(3.0f, "Feels so Good")
        , new ScriptLine(3.0f, "to give feedback")
        , new ScriptLine(1.5f, "to obey")
        , new ScriptLine(5.0f, string.Empty)
        , new ScriptLine(2.0f, "contact")
        , new ScriptLine(5.0f, "SpiralWarden")
        , new ScriptLine(3.0f, "to give feedback")
        , new ScriptLine(5.0f, string.Empty)
        , new ScriptLine(5.0f, "Feels so Good")
        , new ScriptLine(5.0f, string.Empty)
        , new ScriptLine(3.0f, "You'll feel")
        , new ScriptLine(3.0f, "even better")
        , new ScriptLine(3.0f, "and refreshed")
        , new ScriptLine(3.0f, "after woken")
        , new ScriptLine(1.0f, string.Empty)
        , new ScriptLine(3.0f, "on 5")
        , new ScriptLine(5.0f, string.Empty)
        , new ScriptLine(4.0f, "1")
        , new ScriptLine(3.0f, "light tingling")
        , new ScriptLine(5.0f, string.Empty)
        , new ScriptLine(4.0f, "2")
        , new ScriptLine(3.0f, "mind waking")
        , new ScriptLine(5.0f, string.Empty)
        , new ScriptLine(4.0f, "3")
        , new ScriptLine(3.0f, "slowly returning")
        , new ScriptLine(5.0f, string.Empty)
        , new ScriptLine(4.0f, "4")
        , new ScriptLine(3.0f, "becoming conscious")
        , new ScriptLine(5.0f, string.Empty)
        , new ScriptLine(4.0f, "5")
        , new ScriptLine(5.0f, "Wide Awake!")
        , new ScriptLine(2.0f, string.Empty)
        , new ScriptLine(10.0f, "How do you feel?")
    };

    void Start()
    {
        if (HypnoText == null)
        {
            Debug.LogError("HypnoText not set to an valid object!");
        }

        LoadScriptLine();
    }

    void LoadScriptLine()
    {
        currentLine = ScriptLines[currentLineIndex];

        SetupTextLine(currentLine);
    }

    void Update()
    {
        // Once the index reaches the last entry, timing stops, so the index never moves past the
        // end of the array. For an array of length n, advancing halts at index n - 1 and that line
        // stays up.
        if (currentLineIndex >= (ScriptLines.Length - 1))
            return;

        timer += Time.deltaTime;
        // A line is replaced on the first frame where the timer exceeds its StayTime. Its actual
        // time on screen is therefore StayTime plus up to one frame.
        if (timer > currentLine.StayTime)
        {
            timer = 0;
            currentLineIndex++;

            LoadScriptLine();
        }
    }

    void SetupTextLine(ScriptLine line)
    {
        // The text object's own hold time is whatever is left of the line's duration after its
        // fade in and fade out, so the whole appearance fits the line's slot. For example, a 5
        // second line with 1 second fades each way holds for 3 seconds.
        HypnoText.StayTime = line.StayTime - HypnoText.FadeInTime - HypnoText.FadeOutTime;
        HypnoText.SetText(line.LineText);
        HypnoText.Appear();
    }

    /// <summary>
    /// Pairs a display duration in seconds with the text to show; the constructor always replaces
    /// the field defaults.
    /// </summary>
    class ScriptLine
    {
        public float StayTime = 1.0f;
        public string LineText = string.Empty;

        public ScriptLine(float stayTime, string text)
        {
            StayTime = stayTime;
            LineText = text;
        }
    }
}

/*
 * Plays a timed sequence of text lines through a TextSubliminal. The lines come either from the
 * built-in table or from a pipe-separated script in newScriptLines. Timed entries (start, stay,
 * text) are turned by ParseScriptLinesAlt into a flat list of ScriptLine durations, and empty-text
 * entries fill the gaps between lines. StartSession or RestartScript then loads the current entry,
 * and Update adds up elapsed time and steps to the next entry once that entry's stay time has
 * passed. A parse must happen before a session starts, through Start, LoadHardCodedSession or
 * InitWithTextScript; otherwise the list is empty and the session stops on its first Update.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class HypnoScriptPresenter : MonoBehaviour
{
    [TextArea(3, 32)]
    public string newScriptLines;

    public TextSubliminal HypnoText;

    public GameObject EffectRoot;

    public bool StartOnAwake;

    /// <summary>
    /// Seconds spent on the current entry. It is reset to zero on each step, so time past the stay
    /// time is not carried into the next entry.
    /// </summary>
    private decimal timer;

    /// <summary>
    /// Entry whose StayTime Update compares the timer against.
    /// </summary>
    private ScriptLine currentLine;

    /// <summary>
    /// Index into parsedScriptLines, counting pause entries as well as text entries.
    /// </summary>
    private int currentLineIndex;

    private bool isRunning;

    /// <summary>
    /// Total session seconds: the last entry's start plus its stay. It is set only at the end of
    /// ParseScriptLinesAlt, so it is zero until a parse completes.
    /// </summary>
    private decimal length;

    private decimal scriptLengh;

    public bool UseHardcodedSessionText;


    /// <summary>
    /// Built-in session as (start seconds, stay seconds, text). Each start must be at or after the
    /// previous start plus stay, or parsing stops at that line. The constructor overloads let int,
    /// double and float literals be mixed here.
    /// </summary>
    private ScriptLineAlt[] ScriptLines =
    {
        new ScriptLineAlt(0, 2.5f, "Ready for Mindless Trance!"), 
            new ScriptLineAlt(1 + 2.5f, 1.5f, "Hello Subject"),
         new ScriptLineAlt(6.3f, 3f, "Welcome to the Mind Melting Machine!"),
         new ScriptLineAlt(10.4f, 3.75f, "relax your body, relax your mind"),
         new ScriptLineAlt(15.4f, 2f, "loose and comfortable"),
         new ScriptLineAlt(18.5, 2, "won't resist"),
         new ScriptLineAlt(21.4, 1.7f, "you will obey"),
         new ScriptLineAlt(23.8, 1.9f, "you are safe"),
         new ScriptLineAlt(26.3, 3.0f, "here to be conditioned"),
         new ScriptLineAlt(30.1, 2.4, "you desire to go deep!"),
         new ScriptLineAlt(33.5, 3.2, "augmented state of mind"),
         new ScriptLineAlt(38, 4.7, "you want this"),
         new ScriptLineAlt(43, 5f, "improving yourself"),
         new ScriptLineAlt(49.5, 6.5f, "the visuals relax your mind"),
         new ScriptLineAlt(57.0, 2, "calm breathing"),
         new ScriptLineAlt(59.0, 2, "letting go"),
         new ScriptLineAlt(62.0, 20, "Fact"),
         new ScriptLineAlt(83.4, 3f, "your brain works this way"),
         new ScriptLineAlt(87, 5f, "keeping you safe and unharmed"),
         new ScriptLineAlt(118.0, 5f, "expecting a countdown"),
         new ScriptLineAlt(125.0f, 1.5f, "10"),
         new ScriptLineAlt(127, 2f, "relaxing the mind"),
         new ScriptLineAlt(130, 1.5f, "9"),
         new ScriptLineAlt(132, 2f, "relaxing your body"),
         new ScriptLineAlt(135.2, 1.5f, "8"),
         new ScriptLineAlt(137, 2f, "feeling good"),
         new ScriptLineAlt(139.6, 1.5f, "7"),
         new ScriptLineAlt(141.9, 2f, "more relaxed"),
         new ScriptLineAlt(144.6, 1.5f, "6"),
         new ScriptLineAlt(146.8, 3f, "deeper trance on Zero"),
         new ScriptLineAlt(150.8, 1.5f, "5"),
         new ScriptLineAlt(153, 2.5f, "conscious mind letting go"),
         new ScriptLineAlt(156.4, 1.5f, "4"),
         new ScriptLineAlt(158.5, 2.8, "subconscious mind opening up"),
         new ScriptLineAlt(162.5, 1.5f, "3"),
         new ScriptLineAlt(164.5, 3.5f, "getting ready"),
         new ScriptLineAlt(169.1, 1.5f, "2"),
         new ScriptLineAlt(170.9, 2.8, "improved focus"),
         new ScriptLineAlt(174.9, 1.5f, "1"),
         new ScriptLineAlt(176.9, 2.5f, "Ready for Mindless Trance!"),
         new ScriptLineAlt(180.5, 1.5f, "0"),
         new ScriptLineAlt(182.5, 1.5f, "Dropping Deep!"),
         new ScriptLineAlt(185.0, 1.5f, "Deeper and deeper!"),
         new ScriptLineAlt(187.5, 1.6, "mind is blank"),
         new ScriptLineAlt(189.8, 1.5f, "mind is void"),
         new ScriptLineAlt(192.4, 1.5f, "very good"),
         new ScriptLineAlt(194.6, 2.6, "you feel mindless and obedient"),
         new ScriptLineAlt(198.4, 2.9, "this feels so good"),
         new ScriptLineAlt(202.6, 4.2, "reinforcing certain processes"),
         new ScriptLineAlt(208.1, 4.3, "your trigger phrase"),
         new ScriptLineAlt(213.5, 5.2, "switching you into a trance state"),
         new ScriptLineAlt(219.8, 4.1, "you will instantly let go"),
         new ScriptLineAlt(224.5, 2.5f, "no more noisy thinking"),
         new ScriptLineAlt(227.0, 3.2, "opening up for commands"),
         new ScriptLineAlt(231.7, 3.6, "Ready for Mindless Trance!"),
         new ScriptLineAlt(236.5, 10.5f, "Only if trance is safe and trust is given"),
         new ScriptLineAlt(248.1, 12f, "Without safety and trust you won't trance"),
         new ScriptLineAlt(261.2, 9.5f, "With safety and trust you will go deeper"),
         new ScriptLineAlt(271.9, 5.9, "Going deeper now"),
         new ScriptLineAlt(279, 2.5f, "Ready for Mindless Trance!"),
         new ScriptLineAlt(282.6, 3.6, "will have that effect when awake"),
         new ScriptLineAlt(287.2, 3.8, "When already in trance ..."),
         new ScriptLineAlt(291.5, 2.3, "Ready for Mindless Trance!"),
         new ScriptLineAlt(294.4, 1.8, "... will deepen the trance"),
         new ScriptLineAlt(296.6, 2.2, "more mindless"),
         new ScriptLineAlt(299.4, 1.3, "more obedient"),
         new ScriptLineAlt(301.2, 3.5f, "more open to programming"),
         new ScriptLineAlt(305.7, 1.9, "reading or hearing"),
         new ScriptLineAlt(307.7, 1.8, "Ready for Mindless Trance!"),
         new ScriptLineAlt(309.9, 3.3, "will make you go into trance"),
         new ScriptLineAlt(313.4, 3.4, "and always deeper"),
         new ScriptLineAlt(318.0, 5.6, "You know this to be true. your mind accepts and expects"),
         new ScriptLineAlt(326.2, 1.5f, "Ready for Mindless Trance!"),
         new ScriptLineAlt(331.4, 1.5f, "you are obedient"),
         new ScriptLineAlt(333.4, 2.5f, "you are open and accepting"),
         new ScriptLineAlt(340.0, 2.5f, "already doing by now"),
         new ScriptLineAlt(346.0, 3.4, "open and accepting"),
         new ScriptLineAlt(350.7, 1.5f, "always"),
         new ScriptLineAlt(356.0, 2f, "consumed"),
         new ScriptLineAlt(361.0, 2.3, "consciousnees shuts down"),
         new ScriptLineAlt(363.5, 2.4, "subconsciousness opens up"),
         new ScriptLineAlt(367.0, 3f, "accepting"),
         new ScriptLineAlt(371.5, 4.5f, "your mind makes it happen"),
         new ScriptLineAlt(377.5, 4.7, "You know this to be true. your mind accepts and expects"),
         new ScriptLineAlt(383.3, 9f, "You see the effects and become open and obedient"),
         new ScriptLineAlt(393.3, 2.3, "even more obedient"),
         new ScriptLineAlt(396.2, 3.1, "even more open\neven more accepting"),
         new ScriptLineAlt(400.4, 3.5f, "When the program starts you become ..."),
         new ScriptLineAlt(404.1, 2.5f, "Ready for Mindless Trance!"),
         new ScriptLineAlt(407.6, 1.8, "it feels so good"),
         new ScriptLineAlt(410.7, 2.9, "Becoming mindless calms you down"),
         new ScriptLineAlt(414.0, 1.6, "it relaxes you"),
         new ScriptLineAlt(416.9, 4f, "no more stress of thinking"),
         new ScriptLineAlt(421.4, 2.7, "free to let go"),
         new ScriptLineAlt(425.2, 2.4, "you really like this"),
         new ScriptLineAlt(428.2, 2.9, "calm, relaxed, free"),
         new ScriptLineAlt(432.2, 2.4, "you like to be deep"),
         new ScriptLineAlt(435.8, 1.5f, "open"),
         new ScriptLineAlt(438.0, 1.5f, "obedient"),
         new ScriptLineAlt(440.3, 1.5f, "accepting"),
         new ScriptLineAlt(448.2, 2.6, "trance makes you feel good"),
         new ScriptLineAlt(452.1, 2.5f, "you like being deep in trance"),
         new ScriptLineAlt(455.1, 2.5f, "you like to be open and obedient"),
         new ScriptLineAlt(458.9, 1.8, "you like to feel good"),
         new ScriptLineAlt(461.7, 1.5f, "everyone does"),
         new ScriptLineAlt(464.5, 2.1, "it feels good to go deeper"),
         new ScriptLineAlt(467.8, 2.9, "it feels good to become mindless"),
         new ScriptLineAlt(472.0, 2.6, "you like to be open and accepting"),
         new ScriptLineAlt(475.8, 2.9, "you like to become so very obedient"),
         new ScriptLineAlt(480.0, 2.1, "you like to be so open"),
         new ScriptLineAlt(483.2, 2.8, "you like expecting and accepting"),
         new ScriptLineAlt(492.8, 4.6, "You know this to be true. your mind accepts and expects"),

    };

    /// <summary>
    /// Flat playback list built by ParseScriptLinesAlt: text entries plus empty-text pauses, each
    /// holding only its duration.
    /// </summary>
    private List<ScriptLine> parsedScriptLines = new List<ScriptLine>();


    private void Start()
    {
        // Parsing runs when either flag is set, so StartOnAwake always has a list to play.
        if (HypnoText == null)
        {
            Debug.LogError("HypnoText not set to an valid object!");
            return;
        }

        // Moves the text object under EffectRoot so it follows that root's transform.
        HypnoText.transform.SetParent(EffectRoot.transform);

        if (UseHardcodedSessionText || StartOnAwake)
        {
            ParseScriptLines();
        }

        if (StartOnAwake)
        {
            StartSession();
        }
    }

    /// <summary>
    /// Returns the session length from the last parse as a float, or 0 before any parse.
    /// </summary>
    public float getLength()
    {
        return (float)length;
    }

    /// <summary>
    /// You start the session...
    /// </summary>
    public void StartSession()
    {
        if (HypnoText != null)
        {
            HypnoText.gameObject.SetActive(true);
        }

        isRunning = true;


        LoadScriptLine();
    }

    /// <summary>
    /// Uses the built-in table only when newScriptLines is empty. A non-empty but invalid script
    /// logs an error and leaves parsedScriptLines as it was.
    /// </summary>
    private void ParseScriptLines()
    {
        if (newScriptLines.Length == 0)
            ParseScriptLinesAlt(ScriptLines);
        else
        {
            if (!InitWithTextScript(newScriptLines))
                Debug.LogError("newScriptLines is not a valid script!");

        }
    }

    /// <summary>
    /// Converts absolute timings into consecutive durations. Example with the first two built-in
    /// lines: a 2.5 s entry starts at 0 and the next starts at 3.5, so 3.5 - (0 + 2.5) = 1.0 and a
    /// 1.0 s empty entry goes between them. Index 0 is read unconditionally, so at least one
    /// element is expected.
    /// </summary>
    private void ParseScriptLinesAlt(ScriptLineAlt[] scriptLines)
    {
        //Checkif there is an inital time to wait before the first scriptline. If so, add an empty script line with
        //that waiting time.
        parsedScriptLines = new List<ScriptLine>();

        // A first line starting at, say, 4 s gets a 4 s empty entry before it, so its text appears
        // at its stated time.
        if (scriptLines[0].StartTime > 0)
        {
            parsedScriptLines.Add(new ScriptLine(scriptLines[0].StartTime, string.Empty));
        }

        //Add all the script lines and the pauses between them to the list of ScriptLines.
        for (int i = 0; i < scriptLines.Length; i++)
        {
            parsedScriptLines.Add(new ScriptLine(scriptLines[i].StayTime, scriptLines[i].LineText));
            if ((i + 1) < scriptLines.Length)
            {
                var waitTime = scriptLines[i + 1].StartTime - (scriptLines[i].StartTime + scriptLines[i].StayTime);
                // Overlap: the list built so far is kept, the remaining lines are dropped, and
                // length is not updated on this path.
                if (waitTime < 0)
                {
                    return;
                }
                // Lines that touch exactly (waitTime 0) get no pause entry.
                if (waitTime > 0)
                {
                    parsedScriptLines.Add(new ScriptLine(waitTime, string.Empty));
                }
            }
        }

        //Calculate the length of the whole session
        length = scriptLines[scriptLines.Length - 1].StartTime + scriptLines[scriptLines.Length - 1].StayTime;
    }

    private void LoadScriptLine()
    {
        // Nothing is loaded when no list has been parsed.
        if (this.parsedScriptLines == null || this.parsedScriptLines.Count == 0 || this.currentLineIndex > this.parsedScriptLines.Count + 1)
        {
            return;
        }

        currentLine = this.parsedScriptLines[this.currentLineIndex];
        // Pause entries have empty text, so they only take up time and SetupTextLine is not called
        // for them.
        if (currentLine.LineText.Length > 0)
        {
            this.SetupTextLine(currentLine);
        }
    }

    /// <summary>
    /// Replays from the first entry without reparsing, so the current parsedScriptLines is reused.
    /// </summary>
    public void RestartScript()
    {
        if (HypnoText != null)
        {
            HypnoText.gameObject.SetActive(true);
        }


        this.timer = 0;
        this.currentLineIndex = 0;

        this.isRunning = true;
        this.LoadScriptLine();
    }

    void Update()
    {

        // Stops as soon as the last entry has become current, so that entry is loaded but its stay
        // time is never timed here. With an empty list Count - 1 is -1, so the session stops at
        // once.
        if (this.currentLineIndex >= this.parsedScriptLines.Count - 1)
        {
            isRunning = false; //stop the session
        }

        if (!this.isRunning)
        {
            return;
        }

        // Frame time is converted to decimal so it can be compared with the decimal stay times.
        this.timer += (decimal)Time.deltaTime;

        // Example: a 1.0 s pause entry advances on the first frame where the accumulated time
        // exceeds 1.0.
        if (this.timer > currentLine.StayTime)
        {
            this.timer = 0;
            this.currentLineIndex++;
            this.LoadScriptLine();
        }


    }


    /// <summary>
    /// One playback step: how long it lasts and the text to show, which is empty for a pause.
    /// </summary>
    private class ScriptLine
    {
        public decimal StayTime = 1m;

        public string LineText = string.Empty;

        public ScriptLine(decimal stayTime, string text)
        {
            this.StayTime = stayTime;

            this.LineText = text;
        }


    }


    /// <summary>
    /// One timed line as written in a script, with absolute start and stay in seconds.
    /// </summary>
    private class ScriptLineAlt
    {
        public decimal StartTime = 1m;

        public decimal StayTime = 1m;

        public string LineText = string.Empty;

        public ScriptLineAlt(decimal startTime, decimal stayTime, string text)
        {
            this.StartTime = startTime;
            this.StayTime = stayTime;

            this.LineText = text;
        }

        /// <summary>
        /// The double and float inputs are converted with Convert.ToDecimal, so decimal is the only
        /// type used in timing arithmetic.
        /// </summary>
        public ScriptLineAlt(double startTime, double stayTime, string text)
        {
            this.StartTime = System.Convert.ToDecimal(startTime);
            this.StayTime = System.Convert.ToDecimal(stayTime);

            this.LineText = text;
        }

        public ScriptLineAlt(float startTime, float stayTime, string text)
        {
            this.StartTime = System.Convert.ToDecimal(startTime);
            this.StayTime = System.Convert.ToDecimal(stayTime);

            this.LineText = text;
        }
    }


    /// <summary>
    /// Fits HypnoText's fades into the entry's duration: the visible hold is the stay time minus
    /// both fade times. Example: a stay of 2.5 with 0.5 s fades gives a hold of 1.5 s.
    /// </summary>
    private void SetupTextLine(ScriptLine line)
    {
        this.HypnoText.SetText(line.LineText);

        var time = line.StayTime - (decimal)this.HypnoText.FadeInTime - (decimal)this.HypnoText.FadeOutTime;
        // When the fades would take the whole entry or more, Appear is called with 0, the full
        // stay time and 0 instead of the configured fades.
        if (time <= 0)
        {
            this.HypnoText.Appear(0, (float)line.StayTime, 0);
        }
        else
        {
            this.HypnoText.StayTime = (float)(line.StayTime - (decimal)this.HypnoText.FadeInTime - (decimal)this.HypnoText.FadeOutTime);
            this.HypnoText.Appear();
        }
    }


    /// <summary>
    /// Parses a script in which each non-empty line is start|stay|text, with times as
    /// invariant-culture decimals such as 3.5. Any bad line returns false before
    /// ParseScriptLinesAlt runs, so a failed call leaves the current list unchanged.
    /// </summary>
    public bool InitWithTextScript(string text)
    {
        var lines = Regex.Split(text, "\r\n|\r|\n");
        List<ScriptLineAlt> parsedLines = new List<ScriptLineAlt>();

        decimal lineStartTime = 0m;
        decimal lineStayTime = 0m;
        for (int i = 0; i < lines.Length; i++)
        {
            string currentLine = lines[i];

            // Blank lines are skipped. A line of only spaces is not blank here and fails the
            // three-part check.
            if (string.IsNullOrEmpty(currentLine))
                continue;

            string[] curParts = currentLine.Split('|');
            // The line must split into exactly three parts, so the text itself cannot contain a
            // pipe.
            if (curParts.Length != 3)
                return false;

            // End of the previous accepted line, computed before TryParse overwrites the two
            // values; for the first line it is 0.
            decimal previousEndTime = lineStartTime + lineStayTime;

            // AllowDecimalPoint without AllowLeadingSign rejects negative times. Surrounding
            // spaces are removed by Trim first.
            bool parsedStartTime = decimal.TryParse(curParts[0].Trim(), System.Globalization.NumberStyles.AllowDecimalPoint, NumberFormatInfo.InvariantInfo, out lineStartTime);
            bool parsedStayTime = decimal.TryParse(curParts[1].Trim(), System.Globalization.NumberStyles.AllowDecimalPoint, NumberFormatInfo.InvariantInfo, out lineStayTime);
            string lineText = curParts[2].TrimStart();

            if (!parsedStartTime)
                return false;

            if (!parsedStayTime)
                return false;

            // Lines must not overlap. A line starting at 2.0 after one at 0 with stay 2.5 fails,
            // since 2.5 > 2.0.
            if (previousEndTime > lineStartTime)
                return false;

            if (string.IsNullOrEmpty(lineText))
                return false;

            parsedLines.Add(new ScriptLineAlt(lineStartTime, lineStayTime, lineText));
        }

        // A script of only blank lines is rejected, which keeps ParseScriptLinesAlt from reading
        // an empty array.
        if (parsedLines.Count == 0)
            return false;

        ParseScriptLinesAlt(parsedLines.ToArray());
        return true;
    }

    /// <summary>
    /// Like Start, this parses newScriptLines when it is non-empty and the built-in table
    /// otherwise.
    /// </summary>
    public void LoadHardCodedSession()
    {
        ParseScriptLines();
    }
}

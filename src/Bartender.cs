/*
 * Olm answers in three states: Talk works out the answer at once by keyword, stamps the time and
 * enters Thinking, and the State getter moves to Replied on the first read after ThinkSeconds of
 * wall-clock time. Busy and Reply both read through State, so either one can make that move. Reset
 * returns to Idle and clears the answer.
 */
using System;

namespace Scroller;

/// <summary>
/// Olm, who keeps the bar at the Calrachus canteen. Asked something, he thinks a short beat (timed
/// on the clock, as nothing updates him) and answers by what the question is about.
/// </summary>
public class Bartender
{
    public enum Status { Idle, Thinking, Replied }

    public const double ThinkSeconds = 0.9;

    private Status _state;
    private DateTime _askedUtc;
    private string _answer = "";

    public Status State
    {
        get
        {
            // The move to Replied happens when State is read, so a bartender nobody reads stays in
            // Thinking however long ago he was asked.
            if (_state == Status.Thinking && (DateTime.UtcNow - _askedUtc).TotalSeconds >= ThinkSeconds) _state = Status.Replied;
            return _state;
        }
    }

    public bool Busy => State == Status.Thinking;
    public string Reply => State == Status.Replied ? _answer : "";

    public void Reset() { _state = Status.Idle; _answer = ""; }

    public void Talk(string text)
    {
        // The answer is ready now but Reply hides it until State reads Replied; null text becomes
        // empty, matches no topic and gets the shrug.
        _answer = Answer(text ?? "");
        _askedUtc = DateTime.UtcNow;
        _state = Status.Thinking;
    }

    /// <summary>
    /// A plain substring test, so a keyword inside a longer word also counts: "ANYWHERE" matches
    /// "WHERE".
    /// </summary>
    private static bool Any(string q, params string[] words) => Array.Exists(words, w => q.Contains(w));

    /// <summary>Olm's answer for a question, by its topic.</summary>
    public static string Answer(string question)
    {
        // The topics are tried in order and the first match wins: "WHERE DO RUMORS START" gets the
        // rumour answer, not the one about the canteen.
        string q = question.ToUpperInvariant();
        if (Any(q, "RUMOR", "RUMOUR", "LANE", "NEWS", "HEARD", "GOSSIP"))
            return "PILOTS SAY THE EMBER RUN HAS GONE HOT. SOMETHING BIG SLEEPS UNDER THE LAVA THERE, AND BEACON'S CAVES ARE CRAWLING AGAIN. THE BRAVE ONES COME BACK WITH CUBES. THE REST DON'T COME BACK.";
        if (Any(q, "POUR", "DRINK", "SERVE", "MENU", "GLASS", "THIRST"))
            return "DUNE WATER, CUT WITH SOMETHING THAT USED TO BE GRAIN. WARM, CHEAP, AND IT KEEPS A PILOT FLYING. THE GOOD BOTTLE STAYS UNDER THE COUNTER UNTIL YOU'VE EARNED IT.";
        if (Any(q, "WHO", "RUNS", "RUN ", "CALRACHUS", "BOSS", "CHARGE", "MAYOR"))
            return "NOBODY RUNS CALRACHUS. THE TRADERS RUN THE AUCTION, THE SAND RUNS EVERYTHING ELSE, AND I RUN THIS BAR. PAY YOUR TAB AND WE'LL GET ALONG.";
        if (Any(q, "PLACE", "WHERE", "THIS", "CANTINA", "CANTEEN", "VILLAGE"))
            return "THIS IS THE CALRACHUS CANTEEN, THE LAST COOL ROOM BEFORE THE DUNES. BAR ON THE LEFT, AUCTION BOARD ON THE WALL, WORKBENCH OUT BACK. MIND THE SAND ON YOUR BOOTS.";
        return "OLM SHRUGS AND WIPES THE COUNTER. ASK ME ABOUT THIS PLACE, THE LANES, WHAT I POUR, OR WHO RUNS THE VILLAGE.";
    }
}

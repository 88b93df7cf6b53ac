/*
 * Holds the raw counters of one level run and derives its score. Specials found, rescued penguins
 * and time left each earn a bonus. levelScore is their sum, or 0 when the time limit or the rescue
 * minimum failed.
 */
using UnityEngine;

/// <summary>
/// This class holds all the levels stats and may be used to calculate final score etc.
/// </summary>
public class GameStats
{
    public float startTime = 0;
    public float duration = 0;
    public float durationMax = 0;

    public int lastLevelScore = 0;
    public int _previousTotalScore = 0;

    public int durationBonusPer = 0;
    public int ingameCount = 0;
    public int killedCount = 0;
    public int rescuedCount = 0;
    public int rescuedMin = 0;
    public int rescuedBonusPer = 0;
    public int rescuedBonusExtraPer = 0;
    public int specialsFound = 0;
    public int specialsBonusPer = 0;

    public string levelName;
    public GameStats(int oldscore)
    {
        _previousTotalScore = oldscore;
    }

    #region methods
    public float durationLeft
    {
        get { return durationMax - duration; }
    }

    public bool durationFailed
    {
        get { return (duration > durationMax); }
    }

    public bool rescuedFailed
    {
        // Fails once even rescuing every penguin still in play could not reach rescuedMin.
        get { return ((ingameCount + rescuedCount < rescuedMin)); }
    }
    public bool rescuedSucceeded
    {
        get { return (rescuedCount >= rescuedMin); }
    }

    public int specialsScore
    {
        get { return specialsFound * specialsBonusPer; }
    }

    public int rescuedScore
    {
        // Penguins still in play earn the extra rate, on top of the rate for those rescued.
        get { return (!rescuedFailed) ? ingameCount * rescuedBonusExtraPer + rescuedCount * rescuedBonusPer : 0; }
    }

    public int durationScore
    {
        // Example: durationMax 60, duration 45 and durationBonusPer 10 give 150.
        get { return Mathf.RoundToInt((!durationFailed) ? (durationMax - duration) * durationBonusPer : 0); }
    }

    /// <summary>
    /// accessor for current level score used to calculate score to add
    /// </summary>
    public int levelScore
    {
        get { return (!durationFailed && !rescuedFailed) ? (specialsScore + rescuedScore + durationScore) : 0; }
    }

    public int previousTotalScore
    {
        get { return _previousTotalScore; }

    }
    #endregion
}

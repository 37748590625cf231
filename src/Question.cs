/*
 * Serializable question data kept in settings: text, items to rank, per-round flip allowances, a
 * points flag and a ranking type.
 */
using System.Collections.Generic;

[System.Serializable]
public class Question
{
    public QuestionSettings settings;
}

[System.Serializable]
public class QuestionSettings
{
    public string text;
    public List<string> objects;
    public List<int> flipsPerRound; // One entry per round
    public bool showPoints;
    public string rankingType;
}

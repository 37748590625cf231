/// <summary>
/// Serializable settings for one session: responses per round, an aggregation mechanism, hyperswarm
/// size, bootstrapping sample count, clipping, whether flips are used, and a follow-up question
/// type.
/// </summary>
public enum AggregationMechanism { probabilistic, hyperswarm, bootstrapping }

public enum FollowUpQuestionType { none, top, topBot, scaledRanking }

[System.Serializable]
public class SessionSettings
{
    public int responsesPerRound;
    public AggregationMechanism aggregationMechanism;
    public int hyperswarmSize;
    public int bootstrappingSamples;
    public float clipping;
    public bool useFlips;
    public FollowUpQuestionType followUpQuestion;
}

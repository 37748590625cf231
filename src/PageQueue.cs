using System.Collections.Generic;

// One entry per page in questions and rounds.
[System.Serializable]
public class PageQueue
{
    public List<Question> questions = new List<Question>();
    public List<int> rounds = new List<int>();
    public SessionSettings settings;
}

/*
 * Serializable record of one user's answer on one page: the list as they left it and the list as
 * it began.
 */
using System.Collections.Generic;

[System.Serializable]
public class QuestionResponse
{
    public int page;
    public User user;
    public List<string> finalList;
    public List<string> initialList;

    public QuestionResponse(int page, User user, List<string> finalList, List<string> initialList)
    {
        this.page = page;
        this.user = user;
        this.finalList = finalList;
        this.initialList = initialList;
    }
}

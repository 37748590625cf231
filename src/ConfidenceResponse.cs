/*
 * Serializable record pairing a page number and a user with that user's confidence values for the
 * page.
 */
using System.Collections.Generic;

[System.Serializable]
public class ConfidenceResponse
{
    public int page;
    public User user;
    public List<float> responses;

    public ConfidenceResponse(int page, User user, List<float> responses)
    {
        this.page = page;
        this.user = user;
        this.responses = responses;
    }
}

/*
 * Reads a session's settings and questions from a folder-backed database, expands them into a page
 * queue for the game state, and writes responses and confidences back under the session ID. Init
 * must run before UploadGameState, which uses the database Init opens.
 */
using System.Collections.Generic;
using Tamarin.Firebase;
using UnityEngine;

public class DatabaseAccessor : MonoBehaviour
{
    public string folder;
    public Question currentQuestion;
    private FirebaseDatabase database;

    // Loads the session and hands its pages to the game state: each question once for each of its rounds.
    public void Init()
    {
        database = new FirebaseDatabase(folder);
        PageQueue pageQueue = new PageQueue { settings = database.Get<SessionSettings>("settings") };
        foreach (Question q in database.Get<List<Question>>("questions"))
        {
            // A question with three entries in flipsPerRound adds three pages, with rounds 0, 1
            // and 2.
            for (int round = 0; round < q.settings.flipsPerRound.Count; round++)
            {
                pageQueue.questions.Add(q);
                pageQueue.rounds.Add(round);
            }
        }
        // This needs at least one page; an empty queue makes the index throw.
        currentQuestion = pageQueue.questions[0];
        GameObject.Find("GameStateInterface(Clone)").GetComponent<GameStateInterface>().SetQuestionQueue(pageQueue);
    }

    public void UploadGameState(List<QuestionResponse> responses, List<ConfidenceResponse> confidences, string sessionID)
    {
        database.Set(string.Format("sessions/{0}/responses", sessionID), responses);
        database.Set(string.Format("sessions/{0}/confidences", sessionID), confidences);
    }
}

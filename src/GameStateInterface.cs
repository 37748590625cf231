/*
 * Holds the server-side, network-synchronised state of a multi-page ranking session built on
 * Mirror. SetQuestionQueue fills parallel SyncLists indexed by page; repeated questions share a
 * question ID, and later rounds of a question read the tallies and rankings of that question's
 * previous page. Each AddResponse stores the response, adds its [rank][item] tallies, increments
 * the page's response counter, recomputes that page's Borda ranking and may advance activePageID.
 * It then flags a save, which Update performs on the next frame divisible by 100. GetPageRanking
 * returns a full shuffle for round-0 pages and a probabilistic sample from the tallies under the
 * probabilistic mechanism.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Mirror;


public class GameStateInterface : NetworkBehaviour
{
    [SyncVar]
    public int maxTime = 45; //Potentially more dynamic
    [SyncVar]
    public bool showPoints;
    [SyncVar]
    public int minResponsesToNextRound;

    /// <summary>
    /// Every page-indexed SyncList here is rebuilt together in SetQuestionQueue, so index p in each
    /// of them refers to the same page.
    /// </summary>
    public readonly SyncList<QuestionSettings> pageSettings = new SyncList<QuestionSettings>(); // Defines the list of objects to rank

    public readonly SyncList<int> pageRounds = new SyncList<int>();

    public readonly SyncList<string> pageTexts = new SyncList<string>();
    public readonly SyncList<int> pageQuestionIDs = new SyncList<int>();
    public readonly SyncList<List<string>> pageRankings = new SyncList<List<string>>(); // Defines the items ranked by each user
    public readonly SyncList<int> responsesReceivedToPage = new SyncList<int>();
    /// <summary>
    /// Flattened n-by-n grid per page, where n is the page's item count; GetRankCounterIndex maps
    /// [rank][item] into it.
    /// </summary>
    public readonly SyncList<int[]> itemRankCounter = new SyncList<int[]>(); //Length = pageSettings[x].objects.Count^2

    [SyncVar]
    public int numPages;
    [SyncVar]
    public int activePageID;
    [SyncVar]
    public int numUsers;

    public string sessionID;

    [SyncVar]
    public SessionSettings sessionSettings;

    private DatabaseAccessor database;

    public PageQueue pageQueue;
    public Question question;

    public void Start()
    {
        if (!isServer) { return; }
        Debug.Log("Start: starting server.");
        // The session identifier is the UTC file time at server start, written as text.
        sessionID = System.DateTime.Now.ToFileTimeUtc().ToString(); 
        // Depends on an object with this exact clone name being in the scene; GameObject.Find
        // returns null otherwise, and the GetComponent call would then throw.
        database = GameObject.Find("DatabaseAccessor(Clone)").GetComponent<DatabaseAccessor>();
        question = database.currentQuestion;
    }

    private List<QuestionResponse> questionResponses = new List<QuestionResponse>();
    private List<ConfidenceResponse> confidenceResponses = new List<ConfidenceResponse>();

    bool saveNextFrame = false;

    void Update()
    {
        if (isServer)
        {
            // Recounted every frame so the numUsers SyncVar follows connects and disconnects.
            UpdateNumUsers();

            // Saves are batched: responses only set saveNextFrame, and the upload happens on the
            // next frame whose count is a multiple of 100, so several responses can share one
            // upload.
            if (Time.frameCount % 100 == 0){
                if (saveNextFrame)
                {
                    SaveGameStateInDatabase();
                    saveNextFrame = false;
                    Debug.Log("Saved Data to Database.");
                }
                Debug.Log(string.Format("GameStateInterface is working, {0} seconds in, {1} frames", (int) Time.fixedTime, Time.frameCount));
            }
        }
    }

    private void UpdateNumUsers()
    {
        int numConnections = 0;
        // Only non-null connection entries count as users.
        foreach (NetworkConnectionToClient c in NetworkServer.connections.Values)
        {
            if (c != null)
            {
                numConnections++;
            }
        }
        numUsers = numConnections;
    }


    public void SetQuestion(Question q)
    {
        if (!isServer) { return; }
        Debug.Log("Server now setting question");
        question = q;
        //initialize Question variables

        ResetQuestionVariables();
    }

    public int GetPageFlips(int pageID)
    {
        // Reads this page's flip count for its round; e.g. a page in round 2 reads
        // flipsPerRound[2], so that list must be longer than the highest round used.
        return pageSettings[pageID].flipsPerRound[pageRounds[pageID]];
    }

    public void SetQuestionQueue(PageQueue qQueue){
        if (!isServer) { return; }
        Debug.Log("SetQuestionQueue: now running");
        pageQueue = qQueue;
        // Only the first question's showPoints is applied to the whole session.
        sessionSettings = qQueue.settings;
        question = pageQueue.questions[0];
        showPoints = question.settings.showPoints;
        minResponsesToNextRound = sessionSettings.responsesPerRound; // Probably dynamic
        numPages = pageQueue.questions.Count;
        activePageID = 0;

        //Initialize Pages
        //Settings
        pageSettings.Clear();
        foreach (Question q in qQueue.questions)
        {
            pageSettings.Add(q.settings);
        }
        //Question IDs
        pageQuestionIDs.Clear();
        List<Question> questionsEncountered = new List<Question>();
        foreach (Question q in qQueue.questions)
        {
            if (!questionsEncountered.Contains(q))
            {
                questionsEncountered.Add(q);
            }
            // The ID is the position of the question's first appearance in the queue; e.g.
            // questions A, B, A get IDs 0, 1, 0, which is how later pages find earlier instances
            // of the same question.
            pageQuestionIDs.Add(questionsEncountered.FindIndex(o => o == q));
        }
        //Initial Rankings
        pageRankings.Clear();
        for (int pageIndex = 0; pageIndex < numPages; pageIndex++)
        {
            // Each page starts with its question's object list in its configured order until
            // responses replace it.
            pageRankings.Add(qQueue.questions[pageIndex].settings.objects); //Default Rankings in Order
        }
        //Rounds
        pageRounds.Clear();
        for (int pageIndex = 0; pageIndex < numPages; pageIndex++)
        {
            // Expects qQueue.rounds to hold at least numPages entries, one round number per page.
            pageRounds.Add(qQueue.rounds[pageIndex]);
        }
        //Responses
        responsesReceivedToPage.Clear();
        for (int pageIndex = 0; pageIndex < numPages; pageIndex++)
        {
            responsesReceivedToPage.Add(0);
        }
        //RankResponsesAgreement
        itemRankCounter.Clear();
        for (int pageIndex = 0; pageIndex < numPages; pageIndex++)
        {
            // Allocates n*n zeroed tallies, e.g. 16 for four items.
            itemRankCounter.Add(new int[pageSettings[pageIndex].objects.Count * pageSettings[pageIndex].objects.Count]);
        }
    }

    private void ResetQuestionVariables()
    {

    }

    public bool IsFinished(int pageID)
    {
        // Only the last page counts as finished; MaybeEnableNextPage checks this first, so
        // IsNextPageReady never reads past the end of pageRounds.
        if (pageID == numPages - 1)
        {
            return true;
        }
        return false;
    }

    private bool IsNextPageReady()
    {
        // A round-0 page opens at once; a later round waits until the earlier instance of its
        // question has collected minResponsesToNextRound responses.
        if (pageRounds[activePageID + 1] == 0 || GetNumResponsesToPage(activePageID + 1) >= minResponsesToNextRound)
        {
            Debug.Log("IsNextPageReady: next page is ready.");
            return true;
        }
        return false;
    }

    private void SaveGameStateInDatabase()
    {
        Debug.Log("Saving GameState in Database");
        // questionResponses is passed as a new list made by ToList, while confidenceResponses is
        // passed as the live list.
        database.UploadGameState(questionResponses.ToList(), confidenceResponses, sessionID);
    }

    public void AddConfidence(ConfidenceResponse confidence)
    {
        Debug.Log("AddConfidence: Adding confidence");
        confidenceResponses.Add(confidence);
        // Unlike AddResponse, a confidence response is uploaded immediately instead of waiting for
        // the batched save.
        SaveGameStateInDatabase();
    }

    //Indexes as [Rank][objectID]
    public int GetRankCounterIndex(int page, int rank, int objectID)
    {
        // Recovers n from the grid size; e.g. length 16 gives 4, so rank 2, item 1 maps to 2*4+1 =
        // 9.
        int numItems = (int)Mathf.Sqrt(itemRankCounter[page].Length);
        return rank * numItems + objectID;
    }

    public void UpdateQuestionResponseCount(QuestionResponse response)
    {
        Debug.Log("UpdateQuestionResponseCount: server working");
        // Tallies are built in a copy, so the page's array is only ever replaced as a whole and
        // never edited in place.
        int[] tempArray = new int[itemRankCounter[response.page].Length];
        for (int i = 0; i < itemRankCounter[response.page].Length; i++)
        {
            tempArray[i] = itemRankCounter[response.page][i];
        }
        for (int rank = 0; rank < response.finalList.Count; rank++)
        {
            // Matches by string against the page's objects; an item not in that list gives -1 and
            // is skipped by the range check below.
            int objectID = pageSettings[response.page].objects.FindIndex(o => o == response.finalList[rank]);
            if ((0 <= objectID) & (objectID < itemRankCounter[response.page].Length))
            {
                int indexOfRankCounter = GetRankCounterIndex(response.page, rank, objectID);
                tempArray[indexOfRankCounter] = tempArray[indexOfRankCounter] + 1;
            }
        }
        itemRankCounter[response.page] = tempArray; //Hack to get syncvar to do its thing (needs to update as an array overall)
    }

    public void AddResponse(QuestionResponse response)
    {
        Debug.Log(string.Format("AddResponse: server received question respose from user {0}", response.user));
        questionResponses.Add(response);
        // Order matters: the page counter must be incremented before RecalculateQuestionRankings,
        // because that call ends in MaybeEnableNextPage, which reads the counters.
        UpdateQuestionResponseCount(response);
        IncrementPageResponseCounter(response);
        RecalculateQuestionRankings(response);
        // Only flags the upload; Update performs it on a later frame.
        saveNextFrame = true;
    }

    public int GetNumResponsesInAggregation(int pageID)
    {
        if (sessionSettings.aggregationMechanism == AggregationMechanism.hyperswarm)
        {
            return sessionSettings.hyperswarmSize;
        }

        if (sessionSettings.aggregationMechanism == AggregationMechanism.bootstrapping)
        {
            return sessionSettings.bootstrappingSamples;
        }
        else
        {
            // For any other mechanism the count is this page's response count minus one.
            return GetNumResponsesToPage(pageID) - 1;
        }
    }

    public int GetNumResponsesToPage(int pageID)
    {
        // Round-0 pages draw on no earlier responses, so they report zero.
        if (pageRounds[pageID] == 0)
        {
            return 0;
        }
        // A later round reads the counter of the previous page with the same question ID; e.g.
        // pages A(r0), B(r0), A(r1) make page 2 report the responses received by page 0.
        int lastPageOfSameQuestion = FindLastInstanceOfQuestion(pageID);
        return responsesReceivedToPage[lastPageOfSameQuestion];
    }



    private void IncrementPageResponseCounter(QuestionResponse response)
    {
        // Counts responses per page as they arrive, not per question.
        responsesReceivedToPage[response.page]++;

    }

    private void MaybeRecalculateLocalGroupRankings(QuestionResponse response)
    {
    }

    private void RecalculateQuestionRankings(QuestionResponse qR)
    {
        if (!isServer)
        {
            Debug.Log("Question Ranking call not called from SERVER!");
            return;
        }
        Debug.Log("Server now recalculating question rankings");
        // Recomputes from every stored response to this page, not just the new one, so the result
        // replaces the earlier ranking.
        List<QuestionResponse> relevantResponses= questionResponses.FindAll(
            o => o.page == qR.page);
        List<string> newOrder = CalculateRankingFromResponses(relevantResponses);
        SetNewOrder(newOrder, qR.page);
        MaybeEnableNextPage();
    }


    public List<string> GetPageRanking(int pageID, User user)
    {
        Debug.Log("GetPageRanking: getting user page ranking. ");
        if (pageRounds[pageID] == 0)
        {
            // Passing the list length as maxMovement makes RandomizeOrder a full uniform shuffle.
            return RandomizeOrder(pageRankings[pageID], pageRankings[pageID].Count);
        }

        if (sessionSettings.aggregationMechanism == AggregationMechanism.probabilistic)
        {
            return GetProbabilisticRanking(pageID, user);
        }

        Debug.LogError(string.Format("Aggregation Mechanism not found or no longer supported. Page: {0}, mechanism: {1}.",
            pageID, sessionSettings.aggregationMechanism));

        // For pages past round 0, callers receive null under any mechanism other than
        // probabilistic.
        return null;

    }

    public List<string> GetFullRanking(int pageID, User user)
    {
        // Returns the stored Borda ranking of the previous instance of this question, not of this
        // page.
        int lastPageOfSameQuestion = FindLastInstanceOfQuestion(pageID);
        string logString = string.Format(" Calculated Full Ranking for: \nPage {0}, Question {1}, Round {2}. \n", pageID,
                pageQuestionIDs[pageID], pageRounds[pageID])
                + string.Format("Aggregated {0} rankings",
                pageRankings[lastPageOfSameQuestion].Count);
        user.AddLog(logString);

        return pageRankings[lastPageOfSameQuestion];


    }

    public List<string> GetBootstrappedRanking(int pageID, User user)
    {
        int samples = sessionSettings.bootstrappingSamples;
        int lastPageOfSameQuestion = FindLastInstanceOfQuestion(pageID);

        List<QuestionResponse> responsesToPage = questionResponses.FindAll(
            o => o.page == lastPageOfSameQuestion);

        List<QuestionResponse> thisUsersResponses = new List<QuestionResponse>();

        List<int> sampledUsers = new List<int>();
        int randNum;
        // Index of this user's first response in the pool, or -1 if they have none.
        int userIndex = responsesToPage.FindIndex(o => o.user.uniqueID == user.uniqueID);

        // Draws with replacement, so one response can be picked several times; an empty pool skips
        // the loop and yields an empty ranking.
        for (int i = 0; i < samples && responsesToPage.Count > 0; i++)
        {
            randNum = UnityEngine.Random.Range(0, responsesToPage.Count);
            if (randNum == userIndex && responsesToPage.Count > 1) // Don't count this user, unless theirs is the only response
            {
                // The decrement cancels the loop's increment, so a rejected draw does not use up
                // one of the samples.
                i--;
                continue;
            }
            sampledUsers.Add(randNum);
            thisUsersResponses.Add(responsesToPage[randNum]);

        }
        Debug.Log(string.Format("Defined {0} users to aggregate for user {1}: {2} ", samples, userIndex, DebugLogUtils.ListToItemizedString(sampledUsers)));

        List<string> rankingToReturn = CalculateRankingFromResponses(thisUsersResponses, printCounts: true); 
        Debug.Log("Calculated Bootstrapped Ranking with users: " + DebugLogUtils.ListToItemizedString(rankingToReturn));
        string logString = string.Format(" Calculated Bootstrap Ranking for: \nPage {0}, Question {1}, Round {2}. \n", pageID,
                pageQuestionIDs[pageID], pageRounds[pageID])
                +"Users to aggregate: " + DebugLogUtils.ListToItemizedString(sampledUsers);
        user.AddLog(logString);



        return rankingToReturn;
    }

    public int[] ClipCounts(int[] weights)
    {
        // The array passed in is changed in place and also returned.
        int sum = 0;

        for (int i = 0; i < weights.Length; i++)
        {
            if (weights[i] < 0) continue;
            sum += weights[i];
        }

        for (int i = 0; i < weights.Length; i++)
        {
            // Any weight below the fraction clipping of the total is zeroed; e.g. [5,1,4] with
            // clipping 0.2 has a threshold of 2 and becomes [5,0,4]. An all-zero array stays
            // unchanged.
            if (weights[i] < sessionSettings.clipping * sum)
            {
                weights[i] = 0;
            }
        }

        return weights;
    }

    public int GetRandomWeightedIndex(int[] weights)
    {
        // Utility function
        // Gets a random index weighted by the weights array

        // Sanity checks
        if (weights == null || weights.Length == 0) return -1;
        int sum = 0;
        for (int i = 0; i < weights.Length; i++)
        {
            if (weights[i] < 0) continue;
            sum += weights[i];
        }

        // Random.value lies in [0, 1]; the running share s is compared against it.
        float r = UnityEngine.Random.value;
        float s = 0f;

        for (int i = 0; i < weights.Length; i++)
        {
            if (weights[i] <= 0f) continue;

            s += (float)weights[i] / (float)sum;
            // Returns the first index whose cumulative share reaches r; e.g. [5,0,4] with r = 0.6
            // passes 5/9 ≈ 0.56, skips the zero, and returns 2 at 1.0. When every weight is zero
            // nothing is added and the method falls through to -1.
            if (s >= r) return i;
        }

        //If we got to here something wrong happened
        return -1;
    }

    public List<int> GetRanksToAggregate(List<int> rankOrder, int currentRankIndex)
    {

        /* Description: 
         *  If currentRankIndex is not the end of the rankOrder, 
         *      then whichever side is currentRankIndex on, we will receive votes from that side
         *  Else all ranks up to and including this point are aggregated.
         */



        List<int> predecessorRanks = rankOrder.GetRange(0, currentRankIndex + 1);

        // predecessorRanks holds the ranks filled before this step plus the current one; at the
        // last step all of them are pooled.
        if (currentRankIndex == rankOrder.Count - 1)
        {
            return predecessorRanks;
        }

        // Keeps the positions that share the parity of currentRankIndex, the current one included;
        // e.g. with rankOrder [4,0,3,1,2], index 2 gives [4,3] and index 3 gives [0,1], so tallies
        // from the same end of the ranking are pooled.
        List<int> fairRanks = predecessorRanks.Where((o, i) => (i % 2 == currentRankIndex % 2)).ToList();

        Debug.Log(string.Format("Rank ID: {0}, chose: {1} possible ranks to aggregate: {2}", 
            currentRankIndex, 
            DebugLogUtils.ListToItemizedString(fairRanks), 
            DebugLogUtils.ListToItemizedString(predecessorRanks)));

        return fairRanks;
    }

    public List<string> GetProbabilisticRanking(int pageID, User user)
    {
        int lastPageOfSameQuestion = FindLastInstanceOfQuestion(pageID);
        int qSize = pageSettings[lastPageOfSameQuestion].objects.Count; // Length of the questions

        //Create our list of ranks to aggregate for getting our final rank calc (On rank 0 it is trivial)
        List<int> rankOrder = ((new int[qSize]).Select((i, j) => j).ToList());
        // Sorting by distance from the middle and then reversing puts the outermost ranks first
        // and the middle last; e.g. five items give [4,0,3,1,2]. OrderBy keeps ties in input order
        // before the reversal.
        rankOrder = Enumerable.Reverse(rankOrder.OrderBy(
            o => Mathf.Abs(o - (rankOrder.Count / 2)))).ToList(); // From Middle outward

        Debug.Log(rankOrder);

        //Initialize the dictionary and 1 pass to get adjusted weights for probabilistic sampling
        List<int> chosenItems = new List<int>();

        for (int i = 0; i < qSize; i++)
        { //i is rankIndex, we don't want to include our currentRank in the summing, and it is equal to i

            // Step i fills rank rankOrder[i], weighting each item by its tallies at the ranks
            // GetRanksToAggregate returns.
            List<int> ranksToAggregate = GetRanksToAggregate(rankOrder, i);

            int[] itemCounts = new int[qSize];

            for (int j = 0; j < qSize; j++)
            { //j is itemIndex, we need to consider only unselected questions
                // Items already chosen keep a weight of zero, so the weighted draw cannot pick
                // them again.
                if (chosenItems.Contains(j)) continue; //Case where item is already selected.

                foreach (int rank in ranksToAggregate)
                {
                    // Tallies come from the previous instance of this question, so this page's own
                    // responses do not affect its draw.
                    itemCounts[j] += itemRankCounter[lastPageOfSameQuestion][GetRankCounterIndex(lastPageOfSameQuestion, rank, j)];
                }

            }
            itemCounts = ClipCounts(itemCounts);

            int chosenItem = GetRandomWeightedIndex(itemCounts);

            if (chosenItem == -1) { //If this whole round has weird stuff (no counts left, or our clipping weight is too high), draw evenly from the items left
                Debug.Log("What");
                // Uniform fallback among the items not yet chosen, used when the draw returns -1,
                // such as when every remaining tally is zero.
                List<int> itemsLeft = Enumerable.Range(0, qSize).Except(chosenItems).ToList();
                chosenItem = itemsLeft[UnityEngine.Random.Range(0, itemsLeft.Count)];
            }


            chosenItems.Add(chosenItem);
        }

        string[] calculatedRanking = new string[qSize];
        for (int j = 0; j < qSize; j++)
        {
            Debug.Log(string.Format("{0}, {1}, {2}, {3}",
               lastPageOfSameQuestion, chosenItems.Count, j, pageSettings[lastPageOfSameQuestion].objects.Count));

            Debug.Log(DebugLogUtils.ListToItemizedString(chosenItems) ?? "");

            Debug.Log(string.Format("{0}", chosenItems[0]));
            Debug.Log(string.Format("{0}", chosenItems[j]));

            string itemToAdd = pageSettings[lastPageOfSameQuestion].objects[chosenItems[j]];

            // The item chosen at step j is placed at rank rankOrder[j], which turns the fill order
            // back into rank order.
            calculatedRanking[rankOrder[j]] = itemToAdd;

        }



        return calculatedRanking.ToList();
    }

    private List<string> CalculateRankingFromResponses(List<QuestionResponse> responses, bool printCounts = false)
    {
        Debug.Log("CalculateRankingFromResponses: Calculating Local Group Ranking for userIDs");
        // Borda count: sum the rank indices of each item, lowest sum ranks first

        Dictionary<string, int> answerCounts = new Dictionary<string, int>();

        foreach (QuestionResponse questionResponse in responses)
        {
            for (int i = 0; i < questionResponse.finalList.Count; i++)
            {
                if (!answerCounts.ContainsKey(questionResponse.finalList[i]))
                {
                    answerCounts.Add(questionResponse.finalList[i], 0);
                }
                // Adds each item's position, so lower sums rank first; e.g. [a,b,c] and [b,a,c]
                // give a=1, b=1, c=4. An item missing from a response adds nothing for that
                // response, so it can rank ahead of items placed late.
                answerCounts[questionResponse.finalList[i]] += i;
            }

        }

        List<string> newOrder = new List<string>();
        // The sort is stable, so equal sums keep the order in which the dictionary enumerates
        // them.
        foreach (KeyValuePair<string, int> key in answerCounts.OrderBy(key => key.Value))
        {
            newOrder.Add(key.Key);
        }



        if (printCounts)
        {
            Debug.Log(answerCounts);
        }

        return newOrder;
    }

    private List<string> CalculateLocalGroupRanking(int pageID, List<string> userIDs)
    {
        Debug.Log("CalculateLocalGroupRanking: Calculating Local Group Ranking for userIDs");
        //Filter question responses for responses where userId is in set
        List<QuestionResponse> responseSet = questionResponses.FindAll(
            o => o.page == pageID
            && userIDs.Contains(o.user.uniqueID));
        // The response set is limited to this page and the listed user IDs before the Borda count.
        return CalculateRankingFromResponses(responseSet);

    }

    public List<string> RandomizeOrder(List<string> elementOrder, int maxMovement)
    {
        List<string> mutatedOrder = new List<string>();

        List<string> copiedOrder = new List<string>(elementOrder);

        int sizeOfList = copiedOrder.Count;

        for (int i = 0; i < sizeOfList; i++)
        {

            // Each pick is uniform among the first min(maxMovement, remaining) unplaced items;
            // maxMovement 1 keeps the order unchanged, and the full length gives a uniform
            // shuffle.
            int maxIndex = Mathf.Min(maxMovement, sizeOfList - i); //We have to choose some number randomly between elements to prevent underfloweD i
            int newIndex = UnityEngine.Random.Range(0, maxIndex);
            mutatedOrder.Add(copiedOrder[newIndex]);
            copiedOrder.RemoveAt(newIndex);
        }

        return mutatedOrder;
    }

    private void PrintRankings()
    {
        for (int i = 0; i < pageRankings.Count; i++)
        {
            Debug.Log(string.Format("Page {0} ranking: {1} Items \n {2}", i, pageRankings[i].Count, FormatListOfStrings(pageRankings[i])));
        }
    }

    private string FormatListOfStrings(List<string> listString)
    {
        string stringToReturn = "";
        foreach (string s in listString)
        {
            stringToReturn += (s + "\n");
        }
        return stringToReturn;
    }

    private void SetNewOrder(List<string> newOrder, int page)
    {
        if (!isServer)
        {
            Debug.Log("SetNewOrder not called from SERVER!");
            return;
        }
        //Fixing in case pageRankings is not the full amount of pages yet.
        while (pageRankings.Count <= page)
        {
            // Pads with empty lists so the indexed assignment below stays in range.
            pageRankings.Add(new List<string>());
        }

        pageRankings[page] = newOrder;
        Debug.Log(string.Format("New Order set for round {0}: {1}, numItems: {2}", page, newOrder, newOrder.Count));
    }

    private void MaybeEnableNextPage()
    {
        if (!isServer)
        {
            Debug.Log("EnableNewPage not called from SERVER!");
            return;
        }
        Debug.Log("MaybeEnableNextPage");
        if (IsFinished(activePageID))
        {
            return;
        }

        // Advances at most one page per response.
        if (IsNextPageReady())
        {
            activePageID = activePageID + 1;
            Debug.Log(string.Format("Page {0} now active!", activePageID));
        }
    }

    public bool IsHyperswarmEnabled(int page)
    {
        // Depends only on the session's aggregation mechanism.
        return (sessionSettings.aggregationMechanism == AggregationMechanism.hyperswarm);
    }

    public int FindLastInstanceOfQuestion(int page)
    {
        int qID = pageQuestionIDs[page];
        // Searches backward from the page before this one; for a first instance with no earlier
        // match, it logs an error and falls back to page 0.
        for (int i = page - 1; i >= 0; i--)
        {
            if (pageQuestionIDs[i] == qID)
            {
                return i;
            }
        }
        Debug.LogError("Question Not Found");
        return 0;
    }


    public List<string> ConvertSyncListToList(SyncList<string> sList)
    {
        // Copies the elements into a new List.
        List<string> list = new List<string>();
        foreach (string s in sList)
        {
            list.Add(s);
        }
        return list;
    }

    public List<int> ConvertSyncListToList(SyncList<int> iList)
    {
        List<int> list = new List<int>();
        foreach (int i in iList)
        {
            list.Add(i);
        }
        return list;
    }
}

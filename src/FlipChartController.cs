/*
 * Drives one FlipChart session screen: a scripted example question, then a sequence of pages read
 * from the shared game state, each ranked by dragging list tiles under a timer and a move or flip
 * limit. Init must run first to find the child controllers, the game state and the audio source.
 * LoadQuestion sets the starting page, and LoadNextPage then updates page state, texts, timer and
 * list. SubmitRanking logs the ranking, stores it under its question ID and, if needed, opens a
 * follow-up confidence screen. FinishQuestion then shows the end panel, loads the next page or
 * waits, and Update polls the game state until the next page becomes active.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI.Extensions;
using UnityEngine.UI;
using TMPro;

public class FlipChartController : MonoBehaviour
{   
    [Header("Object References")]
    public Question currentQuestion;
    /// <summary>
    /// The user's own ranking from the previous round of the current question; the list starts from
    /// it before the animated move to the group order.
    /// </summary>
    List<string> userResponsesToLastRound;
    /// <summary>
    /// Ranking the game state gives this user for the current page; in later rounds it is the
    /// target of the round-transition animation.
    /// </summary>
    List<string> newPageOrder;
    [Header("In Game References")]
    RoundCounterController counterController;
    InstructionController instructionController;
    public GameStateInterface gameState;
    public DatabaseAccessor database;
    public Player player;
    public User user;
    public Color background;
    [Header("Preset References")]
    public bool useFlipsByDefault;
    public List<string> exampleQuestionDesiredOrder;
    public QuestionSettings exampleQuestion;
    public ListController listController;
    public CounterController arrowCounter;
    public TimerController timer;
    public TMP_Text questionFrontText;
    public TMP_Text questionBackText;
    public GameObject endPanel;
    public WaitScreenController waitScreen;
    public Transform scrollViewTransform;
    public ButtonController buttonController;
    public NewRoundScreenController newRoundScreen;
    public GroupCursorController groupCursor;
    public GameObject disableUIScreen;
    public FollowUpScreenController followUpScreen;
    private Animator animator;
    public AudioClip flipSound;
    private AudioSource audioSource;
    public GlassPaneController glassPane;
    public ProgressBarController progressBar;
    /// <summary>
    /// Index of the page on screen; -1 means no page has been loaded yet, because LoadNextPage
    /// increments it before use.
    /// </summary>
    [SerializeField] int currentPage = -1;
    /// <summary>
    /// The user's latest submitted ranking for each question, indexed by question ID rather than
    /// page index, so a later round of the same question can start from it.
    /// </summary>
    List<List<string>> lastResponsesToQuestions = new List<List<string>>();

    /// <summary>
    /// Must be called before any other method here; the game state and audio source are found by
    /// scene object name, so those names must match.
    /// </summary>
    public void Init(User u)
    {
        user = u;

        counterController = GetComponentInChildren<RoundCounterController>();
        counterController.Init();

        instructionController = GetComponentInChildren<InstructionController>();
        instructionController.Init();

        gameState = GameObject.Find("GameStateInterface(Clone)").GetComponent<GameStateInterface>();
        
        animator = GetComponent<Animator>();

        waitScreen.gameObject.SetActive(false);

        audioSource = GameObject.Find("Audio Source").GetComponent<AudioSource>();
    }

    /// <summary>
    /// Leaves the wait screen once the game state has moved past the current page. When the timer
    /// runs out it is stopped first so the expiry is handled once, then the current ranking is
    /// submitted.
    /// </summary>
    private void Update()
    {
        if (waitScreen.gameObject.activeSelf && NextPageReady())
        {
            animator.SetBool("Waiting For Responses", false);
            LoadNextPage();
        }

        if(timer.IsFinished())
        {
            timer.Stop();
            SubmitRanking();
        }
    }

    public void SetupPlayerReference(Player p)
    {
        player = p;
    }

    /// <summary>
    /// Sets up the example question with the first round's flip allowance, a one-second timer, no
    /// scrolling and disabled buttons; currentPage goes back to -1 so the first real page loads as
    /// page 0.
    /// </summary>
    public async void LoadStart()
    {
        listController.Init(exampleQuestion.objects, false, useFlipsByDefault);
        arrowCounter.Init(exampleQuestion.flipsPerRound[0], false);
        currentPage = -1;

        timer.Init(1, true);

        SetInstructionView();

        scrollViewTransform.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -500);
        questionFrontText.text = exampleQuestion.text;
        counterController.backText.text = "Example Question";
        counterController.frontText.text = "Example Question";

        instructionController.SetOverviewInstructions();
        buttonController.DisableAllButtons();
        scrollViewTransform.GetComponent<ScrollRect>().enabled = false;
    }

    /// <summary>
    /// The cursor drags the example tiles from their initial order into exampleQuestionDesiredOrder
    /// to demonstrate a reorder.
    /// </summary>
    public void ShowExampleReorder()
    {
        groupCursor.SetMode(CursorMode.cursor);
        groupCursor.DemonstrateReorder(listController.GetListElements(), exampleQuestion.objects, exampleQuestionDesiredOrder, buttonController.beginButton, animator);

        instructionController.SetOverviewInstructions2();
        animator.SetTrigger("Animate");
    }


    /// <summary>
    /// currentPage is set one below pageID because LoadNextPage increments it first, so
    /// LoadQuestion(3) shows page 3.
    /// </summary>
    public async void LoadQuestion(int pageID)
    {
        animator.SetTrigger("Begin");
        scrollViewTransform.GetComponent<ScrollRect>().enabled = true;
        listController.Init(gameState.pageRankings[pageID], gameState.showPoints, gameState.sessionSettings.useFlips);
        arrowCounter.Init(gameState.GetPageFlips(pageID), gameState.sessionSettings.useFlips);
        currentPage = pageID - 1;

        LoadNextPage();
    }

    /// <summary>
    /// Builds the new order one slot at a time, each time picking randomly among the first
    /// maxMovement remaining items. For [A,B,C,D] with maxMovement 2, the first pick is A or B. If
    /// B is picked, the next pick is A or C, and so on. maxMovement equal to the count gives a full
    /// shuffle, and 1 keeps the order.
    /// </summary>
    public List<string> RandomizeOrder(List<string> elementOrder, int maxMovement)
    {
        List<string> newOrder = new List<string>();
        List<string> tempList = new List<string>(elementOrder);
        int totalElements = tempList.Count;

        for (int i = 0; i < totalElements; i++)
        {
            int currentIndex = UnityEngine.Random.Range(0, Mathf.Min(maxMovement, totalElements - i));
            newOrder.Add(tempList[currentIndex]);
            tempList.RemoveAt(currentIndex);
        }
        
        return newOrder; 
    }

    /// <summary>
    /// Ends the current page in one of three ways: the end screen if the game state reports the
    /// session finished at this page, the next page if it is already active, or otherwise the wait
    /// screen, which Update leaves once the page becomes active.
    /// </summary>
    private void FinishQuestion()
    {
        Debug.Log("Ranking Logged.");
        if (gameState.IsFinished(currentPage))
        {
            LoadEndScreen();
            Debug.Log("End screen");
        }
        else if (NextPageReady())
        {
            LoadNextPage();
            Debug.Log("Next screen");

        }
        else
        {
            EnterWaitScreen();
            Debug.Log("Entering wait screen");

        }
    }

    /// <summary>
    /// Sends the follow-up answers tagged with the current page and user, then finishes the
    /// question the same way a ranking without follow-up does.
    /// </summary>
    public async void SubmitConfidencePage()
    {
        Debug.Log("Submitted Confidence");
        List<float> confidences = followUpScreen.GetResponses();
        ConfidenceResponse response = new ConfidenceResponse(currentPage, user, confidences);

        player.LogConfidenceMessage(response);

        animator.SetTrigger("Submit Confidence");

        FinishQuestion();

        followUpScreen.gameObject.SetActive(false);
    }

    /// <summary>
    /// Cancels any drag in progress so no tile is left mid-move. It asks the list to log a move on
    /// its next frame, then reads the latest ranking from the move history.
    /// </summary>
    public void SubmitRanking()
    {

        timer.Stop();

        foreach(ReorderableListElement s in transform.GetComponentsInChildren<ReorderableListElement>())
        {
            s.MaybeCancelDrag();
        }

    
        listController.LogMoveNextFrame();

        List<string> currentRanking = listController.moveHistory.GetCurrentMove();

       

        // Pads the list with empty entries until the question ID is a valid index; with two
        // entries and question ID 4, three are added.
        while (lastResponsesToQuestions.Count <= gameState.pageQuestionIDs[currentPage])
        {
            lastResponsesToQuestions.Add(new List<string>());
        }

        Debug.LogFormat("Submitting User Ranking: {0}, {1}, {2}", user.username, lastResponsesToQuestions.Count, gameState.pageQuestionIDs[currentPage]);
        lastResponsesToQuestions[gameState.pageQuestionIDs[currentPage]] = currentRanking;

        QuestionResponse response = new QuestionResponse(currentPage, user, currentRanking, listController.moveHistory.GetMoveHistory()[0]);
        player.LogRankingMessage(response);

        // The animator gets the follow-up type and whether a follow-up will show, so it can choose
        // the matching transition.
        animator.SetInteger("Follow Up Question Type", (int) gameState.sessionSettings.followUpQuestion);
        animator.SetTrigger("Submit Ranking");

   

        animator.SetBool("Show Confidence Question", gameState.sessionSettings.followUpQuestion != FollowUpQuestionType.none);

        if(gameState.sessionSettings.followUpQuestion == FollowUpQuestionType.none)
        {
            FinishQuestion();
            return;
            
        }

        // The top-choice follow-up is skipped in round 0, and the question finishes at once.
        if (gameState.sessionSettings.followUpQuestion == FollowUpQuestionType.top)
        {
            if (gameState.pageRounds[currentPage] == 0)
            {
                animator.SetBool("Show Confidence Question", false);
                FinishQuestion();
                return;

            }
        }

        // With a follow-up, the question is finished later by SubmitConfidencePage instead of
        // here.
        followUpScreen.gameObject.SetActive(true);

        Debug.Log("Played Reset");


        if (gameState.sessionSettings.followUpQuestion == FollowUpQuestionType.top)
        {
            followUpScreen.EnableTopQuestion(currentRanking[0], gameState.pageSettings[currentPage].rankingType);
        } else if (gameState.sessionSettings.followUpQuestion == FollowUpQuestionType.topBot)
        {
            // Asks about the first and last items of the submitted ranking.
            followUpScreen.EnableTopAndBotQuestion(currentRanking[0], currentRanking[currentRanking.Count - 1], gameState.pageSettings[currentPage].rankingType);

        } else if(gameState.sessionSettings.followUpQuestion == FollowUpQuestionType.scaledRanking)
        {
            followUpScreen.EnableScaledRanking(currentRanking);
        }
    }

    public void LoadConfidenceQuestion()
    { 
    }

    /// <summary>
    /// True once the game state's active page is ahead of the page on screen.
    /// </summary>
    bool NextPageReady()
    {
        return gameState.activePageID > currentPage;
    }

    private void EnterWaitScreen()
    {
        animator.SetBool("Waiting For Responses", true);
        timer.Stop();
        waitScreen.SetActive(true, gameState);
        // Shows how many responses are still needed; for example, with a minimum of 5 and 2
        // responses received, the text shows 3 of 5.
        int numResponsesToGivenPage = gameState.GetNumResponsesToPage(gameState.activePageID + 1);
        waitScreen.UpdateWaitScreenText(gameState.minResponsesToNextRound - numResponsesToGivenPage, gameState.minResponsesToNextRound);
    }

    private void LoadEndScreen()
    {
        endPanel.SetActive(true);
        this.gameObject.SetActive(false);
    }

    IEnumerator AwaitSeconds(float time)
    {
        yield return new WaitForSeconds(time);
    }

    /// <summary>
    /// Reads the previous page's round, so it must only run when currentPage is above 0, as
    /// SetPageContext ensures. Question numbers are shown 1-based, and the round counter changes
    /// only when the round differs from the previous page's.
    /// </summary>
    void SetQuestionAndCounterTexts()
    {
        buttonController.DisableAllButtons();
        questionFrontText.text = string.Format("Q{0}: {1}", gameState.pageQuestionIDs[currentPage] + 1, gameState.pageSettings[currentPage].text);

        if(gameState.pageRounds[currentPage - 1] != gameState.pageRounds[currentPage]) 
        {
            counterController.SetBackText(gameState.pageRounds[currentPage - 1]);
            counterController.SetFrontText(gameState.pageRounds[currentPage]);
        }
    }

    /// <summary>
    /// Must run before SetPageContext and SetFlipChartContext, which read the orders set here. For
    /// a round above 0, the question's entry in lastResponsesToQuestions must already have been
    /// filled by an earlier SubmitRanking.
    /// </summary>
    private void UpdatePageVariables()
    {
        newPageOrder = gameState.GetPageRanking(currentPage, user);

        if(gameState.pageRounds[currentPage] > 0) // Not the first question, so this is last round's options
        {
            userResponsesToLastRound = lastResponsesToQuestions[gameState.pageQuestionIDs[currentPage]];
        }

        animator.SetInteger("Round ID", gameState.pageRounds[currentPage]);

        if (currentPage > 0)
        {
            animator.SetBool("Next Question Is Same", gameState.pageQuestionIDs[currentPage] == gameState.pageQuestionIDs[currentPage - 1]);
        }
    }

    /// <summary>
    /// The first page sets up the progress bar from the page count and shows the question directly.
    /// Later pages trigger the new-round animation when the round number changes. Every page gets a
    /// fresh timer from the game state's maximum time.
    /// </summary>
    private void SetPageContext()
    {
        
        if(currentPage > 0) 
        {
            if(gameState.pageRounds[currentPage] != gameState.pageRounds[currentPage - 1])
            {
                animator.SetTrigger("Show New Round");
            }
            SetQuestionAndCounterTexts();
        }
        else
        {
            
            progressBar.Init(gameState.pageSettings.Count);

            questionFrontText.text = string.Format("Q{0}: {1}", gameState.pageQuestionIDs[currentPage] + 1, gameState.pageSettings[currentPage].text);
            counterController.SetFrontText(gameState.pageRounds[currentPage]);
        }
        progressBar.UpdateProgress(currentPage);
        SetInstructionsPage1();
        timer.Init(gameState.maxTime, true);
        timer.UpdateDisplay();
        waitScreen.gameObject.SetActive(false);
    }

    /// <summary>
    /// From round 1 on, the list starts from the user's previous answer so AnimateRoundTransition
    /// can move it to the group order; round 0 shows the game state's order directly.
    /// </summary>
    private void SetFlipChartContext()
    {
        arrowCounter.Init(gameState.GetPageFlips(currentPage), gameState.sessionSettings.useFlips);
        if (gameState.pageRounds[currentPage] > 0)
        {
            
            listController.LoadNewList(userResponsesToLastRound, gameState.showPoints);
        }
        else
        {
            listController.LoadNewList(newPageOrder, gameState.showPoints);
 
        }
    }

    /// <summary>
    /// Turns off rank-label animation for five frames while the list is rebuilt. After the short
    /// wait it sets the five frames again and relabels, so the new page's ranks appear without
    /// animating.
    /// </summary>
    private async void LoadNextPage()
    {
        currentPage++;
        listController.SetNoFlipFrames(5);
        UpdatePageVariables();
        SetPageContext();
        SetFlipChartContext();

        await AwaitSeconds(0.001f);

        listController.SetNoFlipFrames(5);
        listController.UpdateLabels();
    }

    /// <summary>
    /// Round 0 has no earlier ranking to animate from. Otherwise the timer and scrolling are paused
    /// and the flip limit is lifted so the cursor's moves are not reverted, while the cursor moves
    /// the list from the user's last ranking to the new page order.
    /// </summary>
    public void AnimateRoundTransition()
    {
        if(gameState.pageRounds[currentPage] == 0)
        {
            return;
        }
        timer.Pause(true);
        scrollViewTransform.GetComponent<ScrollRect>().enabled = false;
        listController.enforceFlipLimit = false;
        groupCursor.SetMode(CursorMode.gantry);
        groupCursor.ReorderList(listController.GetListElements(), userResponsesToLastRound, newPageOrder, buttonController.getStartedButton, animator);
        buttonController.getStartedButton.interactable = false;
    }

    /// <summary>
    /// In moves mode the move count shown comes from the cursor's trajectory length: 26 points give
    /// (26 - 2) / 8 = 3. That count is read after AnimateRoundTransition has passed the lists to
    /// the cursor. In flips mode, the flip counts stored by SetPolledInstructions1 are kept.
    /// </summary>
    public void ShowGroupRanking()
    {
        animator.SetTrigger("Show Group Ranking");
        AnimateRoundTransition();
        if(gameState.sessionSettings.useFlips)
        {
            instructionController.SetPolledInstructions2();
        }
        else
        {
            instructionController.SetPolledInstructions2((groupCursor.trajectoryQueue.trajectory.Count - 2) / 8);
        }
        
    }

    /// <summary>
    /// Reloading the list from its current order makes the animated group order the new baseline,
    /// so the flip count starts from zero and counts only the user's own changes this round.
    /// </summary>
    public void GetStartedOnNewRound()
    {
        listController.enforceFlipLimit = true;

        listController.LoadNewList(listController.GetCurrentOrder(), gameState.showPoints);
        listController.UpdateFlipCount();
        timer.transform.parent.gameObject.SetActive(true);
        scrollViewTransform.GetComponent<ScrollRect>().enabled = true;
        scrollViewTransform.GetComponent<ReorderableList>().IsDraggable = true;
        animator.SetTrigger("Expand");
        buttonController.EnableControlButtons();
        timer.Init(gameState.maxTime);
        instructionController.ToggleInstructions(false);
        disableUIScreen.SetActive(false);
    }

    public void SetInstructionView()
    {
        
        timer.transform.parent.gameObject.SetActive(false);
        instructionController.ToggleInstructions(true);
    }

    /// <summary>
    /// In later rounds it counts flips between the user's last ranking and the new group order,
    /// logs both orders for debugging and passes the count to the polled instructions.
    /// </summary>
    public void SetInstructionsPage1()
    {
        
        SetInstructionView();
        if (gameState.pageRounds[currentPage] > 0)
        {
            int flips = ListController.CalculateFlips(userResponsesToLastRound, newPageOrder);
            
            string message = "USER RANKING OLD: ";

            foreach(var o in userResponsesToLastRound)
            {
                message += "\n   " + o;
            }
            message += "\n\n New: ";


            foreach(var o in newPageOrder)
            {
                message += "\n   " + o;
            }

            message += String.Format("\n\n num Flips total: {0}", flips);
          

            Debug.Log(message);

            
            instructionController.SetPolledInstructions1(gameState.pageRounds[currentPage], gameState.GetNumResponsesInAggregation(currentPage), newPageOrder, gameState.GetPageFlips(currentPage), flips);

        } else {
            instructionController.SetDefaultInstructions(gameState.GetPageFlips(currentPage));
        }
    }

    /// <summary>
    /// Round 0 gets a fully shuffled copy of the page ranking; later rounds reuse the rankings of
    /// the latest page showing the same question, as found by the game state.
    /// </summary>
    List<string> GetPageOrder(int pageID)
    {
        if(gameState.pageRounds[pageID] == 0)
        {
            return RandomizeOrder(gameState.pageRankings[pageID], gameState.pageRankings[pageID].Count); 
        } else 
        { 
            
            int lastOccurrenceOfQuestionPresentationID = gameState.FindLastInstanceOfQuestion(pageID);
            return gameState.pageRankings[lastOccurrenceOfQuestionPresentationID];
        }
    }

    private void PlayFlipSound()
    {
        audioSource.PlayOneShot(flipSound);
    }
}

/*
 * A networked player that, on the local client only, links itself to the question screen's
 * FlipChartController. It forwards ranking and confidence responses to the server through the
 * Messager on the same object.
 */
using System;
using Mirror;
using UnityEngine;
using Random = UnityEngine.Random;

public class Player : NetworkBehaviour
{
    public FlipChartController flipChart;
    public User user;


    private Messager messager;

    void Start() {
        if (!isLocalPlayer) return;
        
        SetupMessager();

    }

    private void Update() {
        if (!isLocalPlayer) return;
        // Retried every frame until found; an exception, such as the one from a missing
        // QuestionScreen, is swallowed so the next frame tries again.
        if (flipChart == null) {
            try {
                flipChart = GameObject.Find("QuestionScreen").GetComponent<FlipChartController>();
                flipChart.SetupPlayerReference(this);            
            }
            catch { }
        }
    }

    private void SetupMessager() {
        messager = GetComponent<Messager>();
    }
    
    /// <summary>
    /// The Messager is fetched lazily if Start has not set it. finalList is sent as the ranking,
    /// initialList as the shown ranking, and page as the round.
    /// </summary>
    public void LogRankingMessage(QuestionResponse response) {        
        if (messager == null) {
            SetupMessager();
        }
        
        // Send ranking update
        messager.SendRanking(response.finalList, response.initialList, response.user, response.page);
    }
    
    public void LogConfidenceMessage(ConfidenceResponse response) {        
        if (messager == null) {
            SetupMessager();
        }
        
        // Send confidence update
        messager.SendConfidence(response.responses, response.user, response.page);
    }
    
}

/*
 * Packs a client's ranking or confidence values, together with the user and round, into Mirror
 * network messages and sends them to the server. NewNetworkManager registers server handlers for
 * both message types.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class Messager : MonoBehaviour
{
    private GameStateInterface gameState;
    public struct RankingMessage : NetworkMessage {
        public List<string> ranking;
        /// <summary>
        /// The order the items were shown in, sent alongside the submitted ranking.
        /// </summary>
        public List<string> shownRanking;
        public User user;
        public int round;
    }

    public void SendRanking(List<string> rankedList, List<string> shownList, User user, int round) {
        RankingMessage rankingMessage = new RankingMessage {
            ranking = rankedList, 
            shownRanking = shownList,
            user = user,
            round = round           
        };

        NetworkClient.Send(rankingMessage);
        Debug.Log($"Message sent: {rankingMessage}");
    }

    public struct ConfidenceMessage : NetworkMessage {
        public List<float> confidence;
        public User user;
        public int round;
    }
    public void SendConfidence(List<float> _confidence, User user, int round) {
        ConfidenceMessage confidenceMessage = new ConfidenceMessage {
            confidence = _confidence, 
            user = user,
            round = round           
        };

        NetworkClient.Send(confidenceMessage);
        Debug.Log($"Message sent: {confidenceMessage}");
    }

}

/*
 * Runs the confidence questions shown after a ranking, in one of three layouts: a top-item slider,
 * top and bottom sliders, or a scaled ranking of all items. Each Enable method records its layout
 * and shows only that layout's panels. The slider layouts also set the question text and reset the
 * sliders to 0.5. GetResponses reads answers in the last recorded layout, so it belongs after the
 * Enable call for the current page.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FollowUpScreenController : MonoBehaviour
{
    public GameObject topQuestion; // Holds the question's text and slider
    public GameObject botQuestion;
    public ScaledRankingController scaledRanking;
    FollowUpQuestionType questionType;

    public List<float> GetResponses()
    {
        if (questionType == FollowUpQuestionType.scaledRanking)
        {
            return scaledRanking.GetScaledRanks();
        }
        // The top slider's value comes first, and the bottom one is appended only in the
        // top-and-bottom layout, giving one or two values.
        List<float> responses = new List<float> { topQuestion.GetComponentInChildren<Slider>().value };
        if (questionType == FollowUpQuestionType.topBot)
        {
            responses.Add(botQuestion.GetComponentInChildren<Slider>().value);
        }
        return responses;
    }

    public void EnableTopQuestion(string topItem, string rankingType)
    {
        Show(FollowUpQuestionType.top);
        AskConfidence(topQuestion, string.Format("How confident are you that {0} ranks first by {1}?", topItem, rankingType));
    }

    public void EnableTopAndBotQuestion(string topItem, string botItem, string rankingType)
    {
        Show(FollowUpQuestionType.topBot);
        AskConfidence(topQuestion, string.Format("How confident are you that {0} ranks first by {1}?", topItem, rankingType));
        AskConfidence(botQuestion, string.Format("How confident are you that {0} ranks last by {1}?", botItem, rankingType));
    }

    public void EnableScaledRanking(List<string> ranking)
    {
        Show(FollowUpQuestionType.scaledRanking);
        scaledRanking.Init(ranking);
    }

    void Show(FollowUpQuestionType type)
    {
        questionType = type;
        topQuestion.SetActive(type == FollowUpQuestionType.top || type == FollowUpQuestionType.topBot);
        botQuestion.SetActive(type == FollowUpQuestionType.topBot);
        scaledRanking.gameObject.SetActive(type == FollowUpQuestionType.scaledRanking);
    }

    void AskConfidence(GameObject question, string text)
    {
        // Writes into the first text and the first slider found under the panel.
        question.GetComponentInChildren<TMP_Text>().text = text;
        question.GetComponentInChildren<Slider>().value = 0.5f;
    }
}

using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// The scale runs down this object's rect: rank 0 at its top, rank 1 at its bottom.
public class ScaledRankingController : MonoBehaviour
{
    public Knob knobPrefab;
    public ListController listController;
    public int numItems;
    List<Knob> knobs = new List<Knob>();

    // Makes a knob for each item, joined to that item's tile; the first and last stay at the ends of the scale.
    public void Init(List<string> ranking)
    {
        foreach (Knob k in knobs)
        {
            Destroy(k.gameObject);
        }
        knobs.Clear();
        numItems = ranking.Count;
        for (int i = 0; i < numItems; i++)
        {
            Knob knob = Instantiate(knobPrefab, transform);
            knob.name = "Knob" + (i + 1);
            knob.rank = numItems > 1 ? (float)i / (numItems - 1) : 0f;
            knob.transform.position = GetLocationFromRank(knob.rank);
            GameObject tile = listController.GetListElements().Find(o => o.name == ranking[i]).gameObject;
            knob.Init(i == 0 || i == numItems - 1, tile, this);
            knobs.Add(knob);
        }
        Update();
    }

    public float GetScaledRank(Vector3 worldPoint)
    {
        Rect rect = GetComponent<RectTransform>().rect;
        return (transform.position.y + rect.yMax - worldPoint.y) / rect.height;
    }

    public Vector3 GetLocationFromRank(float rank)
    {
        Rect rect = GetComponent<RectTransform>().rect;
        return new Vector3(transform.position.x, transform.position.y + rect.yMax - rank * rect.height);
    }

    public List<float> GetScaledRanks()
    {
        return knobs.Select(k => k.rank * (numItems - 1) + 1).ToList();
    }

    // Each knob's rank follows its height, kept between its neighbours' ranks.
    void Update()
    {
        foreach (Knob k in knobs)
        {
            k.rank = GetScaledRank(k.transform.position);
        }
        for (int i = 0; i < knobs.Count; i++)
        {
            knobs[i].SetMinMaxRank(i == 0 ? 0f : knobs[i - 1].rank, i == knobs.Count - 1 ? 1f : knobs[i + 1].rank);
        }
    }
}

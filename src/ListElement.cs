/*
 * A list tile showing an item and its rank; Init also renames the object to the item, so tiles can
 * be found by item name.
 */
using TMPro;
using UnityEngine;

public class ListElement : MonoBehaviour
{
    public TMP_Text itemText;
    public TMP_Text rankText;
    public bool hasBeenMoved;

    public void Init(string item, int rank, ListElementSettings settings)
    {
        name = item;
        itemText.text = item;
        UpdateRank(rank, false);
    }

    public void UpdateRank(int rank, bool animate)
    {
        rankText.text = rank.ToString();
    }
}

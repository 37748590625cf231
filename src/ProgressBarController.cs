/*
 * Shows the page one-based as Page N of M; Init sets M and shows page 0 as Page 1 of M.
 */
using TMPro;
using UnityEngine;

public class ProgressBarController : MonoBehaviour
{
    public TMP_Text progressText;
    int numPages;

    public void Init(int pages)
    {
        numPages = pages;
        UpdateProgress(0);
    }

    public void UpdateProgress(int page)
    {
        progressText.text = string.Format("Page {0} of {1}", page + 1, numPages);
    }
}

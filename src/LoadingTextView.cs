/*
 * Cycles a loading label through zero to three trailing dots, advancing one step every fifteen
 * frames, so the speed follows the frame rate; Start replaces any string set earlier, so
 * SetLoadingString only sticks once Start has run.
 */
using UnityEngine;
using UnityEngine.UI;
using Pellabex.Quaneno;

public class LoadingTextView : MonoBehaviour
{
    [SerializeField]
    private Text loadingText;

    private int dotCount;
    private const int MAX_DOTS = 3;
    private int dotDelayCounter;
    private const int DOT_FRAME_DELAY = 15;

    private string loadingString;

    private void Start()
    {
        loadingString = LocalisationManager.GetLocale("loading");
        // Starting at the delay makes the first Update show the label with one dot at once instead
        // of waiting fifteen frames.
        dotDelayCounter = DOT_FRAME_DELAY;
    }

    public void SetLoadingString(string loadingString)
    {
        this.loadingString = loadingString;
    }

    private void Update()
    {
        dotDelayCounter++;

        if (dotDelayCounter >= DOT_FRAME_DELAY)
        {
            dotCount++;
            // With MAX_DOTS at 3 the label goes "x.", "x..", "x...", then plain "x" and repeats.
            if (dotCount > MAX_DOTS)
            {
                dotCount = 0;
            }

            string newString = loadingString;
            for (int i = 0; i < dotCount; i++)
            {
                newString += ".";
            }

            dotDelayCounter = 0;
            loadingText.text = newString;
        }
    }
}

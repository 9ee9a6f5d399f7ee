/*
 * Tutorial progress meter made of an array of block images and a "done/total" chapter label. Start
 * sets the localized title and content text and calls Refresh. Refresh enables the blocks below
 * Global.mapNodeIndex. AddProgressBlock reveals one block with a fade and updates the counter.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
    public class TutorialProgressBar : MonoBehaviour 
    {
        [SerializeField]
        private TextMeshProUGUI titleText;

        [SerializeField]
        private TextMeshProUGUI contentText;

        [SerializeField]
        private Image[] meterGroup;

        [SerializeField]
        private TextMeshProUGUI chapterProgressText;

        // Use this for initialization
        void Start () 
    	{
            titleText.SetLocale("training_progress_title", false);
            contentText.SetLocale("training_progress_content", false);

    		Refresh();
        }
    	
    	// Update is called once per frame
    	void Update () 
    	{
    		
    	}

        /// <summary>
        /// The block is made visible at alpha 0 and then faded to full alpha over one second,
        /// ignoring timeScale. The label shows index + 1, so index 2 gives "3/" followed by the
        /// chapter count.
        /// </summary>
        public void AddProgressBlock (int index)
        {
            meterGroup[index].enabled = true;
            meterGroup[index].color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            meterGroup[index].canvasRenderer.SetAlpha(0f);
            meterGroup[index].CrossFadeAlpha (1f, 1f, true);

            chapterProgressText.text = (index + 1) + "/" + Global.TutorialChapterCount;
        }

    	/// <summary>
    	/// Blocks with an index below Global.mapNodeIndex are enabled. For example, mapNodeIndex 3
    	/// shows blocks 0 to 2 and the label "3/" followed by the chapter count.
    	/// </summary>
    	public void Refresh() 
    	{
    		for (int i = 0; i < meterGroup.Length; i++)
    		{
    			meterGroup[i].enabled = i < Global.mapNodeIndex;
    		}

    		int progress = Global.mapNodeIndex;
    		chapterProgressText.text = progress + "/" + Global.TutorialChapterCount;
    	}
    }
}

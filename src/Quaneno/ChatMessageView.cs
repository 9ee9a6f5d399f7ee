/*
 * Shows one chat line (rank icon, rank number, sender name and text) and fades the row in over
 * half a second of real time. Init fills the row from the rank static model and restarts the fade,
 * so a row can be reused for a new message. Update then fades the row out as it rises above world
 * height 2.
 */
using Pellabex.Assets;
using Pellabex.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
    public class ChatMessageView : MonoBehaviour
    {
        [SerializeField]
        private Image rankIcon;

        [SerializeField]
        private TMPro.TextMeshProUGUI rankNumber;

        [SerializeField]
        private TMPro.TextMeshProUGUI nameText;

        [SerializeField]
        private TMPro.TextMeshProUGUI messageText;

        private CanvasGroup canvasGroup;

        private void Start ()
        {
            canvasGroup = GetComponent<CanvasGroup>();
            canvasGroup.alpha = 0f;

            Go.to(canvasGroup, 0.5f, new GoTweenConfig().floatProp("alpha", 1f).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate).setEaseType(GoEaseType.BackOut));
        }

        public void Init(bool isObserver, string name, string message, int rank)
        {
            // The rank model is looked up by "rank_" plus the number, so rank 3 reads "rank_3".
            SMRank smRank = StaticModelManager.GetStaticModelObject<SMRank>("rank_" + rank);

            Sprite rankIconSprite = AssetManager.GetUnityAsset<Sprite>(smRank.IconSmall.Id);
            rankIcon.sprite = rankIconSprite;

            nameText.text = name;
            messageText.text = message;
            rankNumber.text = smRank.Rank.ToString();

            canvasGroup = GetComponent<CanvasGroup>();
            canvasGroup.alpha = 0f;

            // Stops any fade still running from Start or an earlier Init, so the new fade starts
            // alone from zero.
            Go.killAllTweensWithTarget(canvasGroup);
            Go.to(canvasGroup, 0.5f, new GoTweenConfig().floatProp("alpha", 1f).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate).setEaseType(GoEaseType.BackOut));
        }

        private void Update()
        {
            if(transform.position.y > 2)
            {
                // Alpha falls linearly from 1 to 0 as y goes from 2 to 3. At y 2.4 it is 0.6, and
                // from y 3 up it stays 0.
                float alphaValue = Mathf.Max(3 - transform.position.y, 0);
                canvasGroup.alpha = alphaValue;
            }
            else
            {
                canvasGroup.alpha = 1;
            }
        }
    }
}

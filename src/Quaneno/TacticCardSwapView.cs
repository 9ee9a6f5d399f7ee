using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
    /// <summary>
    /// The display of the tactic card the player has selected when they are swapping.
    /// </summary>
    public class TacticCardSwapView : MonoBehaviour
    {
        /// <summary>
        /// Parent of the created card view, assigned in the inspector.
        /// </summary>
        [SerializeField]
        Transform tacticCardHolder = null;

        TacticCardView tacticCardView;


        public void Show(TacticCard tacticCard)
        {
            // Built on the first Show and reused; Hide only deactivates this panel, so the view is
            // kept.
            if (tacticCardView == null)
            {
                tacticCardView = Utils.GameObjectUtils.InstantiatePrefab("Meta/TacticCardView", "TacticCardView", tacticCardHolder).GetComponent<TacticCardView>();
            }

            gameObject.SetActive(true);
            tacticCardView.SetCard(tacticCard, false, false);
        }


        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}

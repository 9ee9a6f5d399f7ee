/*
 * Shows or hides the referenced rank-star object on request.
 */
using TMPro;
using UnityEngine;

namespace Pellabex.Quaneno
{
    public class MenuRankStar : MonoBehaviour
    {
        [SerializeField] private GameObject rankStarGO;
        
        public void Show()
        {
            rankStarGO.SetActive(true);
        }
        
        public void Hide()
        {
            rankStarGO.SetActive(false);
        }

    }
}

/*
 * Keeps a UI marker above a fighter's head in screen space and shows player or enemy icons.
 * Initialize must run first: it finds the camera, stores the fighter and its view, and sets which
 * icons show. Update then projects the head position each frame and moves the marker, and for
 * enemies it swaps the icon when targeted. FinalizeAll destroys the marker's children.
 */
using UnityEngine;
using UnityEngine.UI;
using Pellabex.Quaneno.Enjin;
using Pellabex.Utils;

namespace Pellabex.Quaneno
{
    public class FighterMarker : MonoBehaviour
    {
        public RectTransform container;

        public GameObject playerIcon;
        public GameObject enemyIcon;
        public GameObject enemySelectedIcon;

        public EnergyBar energyBar;

        Fighter fighter;
        FighterView fighterView;

        Camera cam;

        bool enemy;

        public void Initialize(Fighter fighter, FighterView fighterView, bool enemy)
        {
            // Looks the camera up by name, so an object called FightCamera must exist when this
            // runs.
            cam = GameObject.Find("FightCamera").GetComponent<Camera>();

            this.fighter = fighter;
            this.fighterView = fighterView;
            this.enemy = enemy;

            if (enemy)
            {
                playerIcon.gameObject.SetActive(false);
                enemyIcon.gameObject.SetActive(true);
                enemySelectedIcon.gameObject.SetActive(false);
                energyBar.gameObject.SetActive(true);
                // Only enemies show an energy bar.
                energyBar.Initialize(fighter);
            }
            else
            {
                playerIcon.gameObject.SetActive(true);
                enemyIcon.gameObject.SetActive(false);
                enemySelectedIcon.gameObject.SetActive(false);
                energyBar.gameObject.SetActive(false);
            }
        }

        void Update()
        {
            // Does nothing until Initialize has set both references.
            if (fighter != null && fighterView != null)
            {
                Vector3 headPos = fighterView.Head.position;
                Vector3 screenPoint = cam.WorldToScreenPoint(headPos);

                // Divides both axes by the screen width to keep the aspect ratio. For example,
                // x=960 on a 1920-wide screen becomes 0.5 times REF_WIDTH, and the marker is then
                // raised by 125 units.
                container.anchoredPosition = (screenPoint / Screen.width) * ViewUtils.REF_WIDTH + new Vector3(0f, 125f, 0f);

                if (enemy)
                {
                    // This is true when the fighter's opponent targets this fighter in return.
                    bool opponentChoseYou = (fighter.Opponent != null && fighter.Opponent.Opponent == fighter);

                    enemyIcon.gameObject.SetActive(!opponentChoseYou);
                    enemySelectedIcon.gameObject.SetActive(opponentChoseYou);
                }
            }
        }

        public void FinalizeAll()
        {
            GameObjectUtils.DestroyAllChildren(gameObject);
        }
    }
}

/*
 * Displays one tactic's icon and XP progress for the current user's fighter, and reports clicks by
 * raising OnSelect with that tactic's id. Init must run before OnClick so the stored id is set.
 */
namespace Pellabex.Quaneno
{
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;
    using Pellabex.Assets;

    public class GuildRequestTacticView : MonoBehaviour
    {
        [SerializeField] private Image tacticIcon;
        [SerializeField] private Slider xPFill;
        [SerializeField] private TextMeshProUGUI textXp;

        public delegate void OnSelectEventHandler(string tacticId);

        public event OnSelectEventHandler OnSelect;

        private string tacticId;

        public void Init(string tacticId)
        {
            this.tacticId = tacticId;
            SMTactic tactic = StaticModelManager.GetStaticModelObject<SMTactic>(tacticId);
            this.tacticIcon.sprite = AssetManager.GetUnityAsset<Sprite>(tactic.Icon.Id);
            FighterTactic fighterTactic = Global.User.Fighter.GetTactic(tacticId);

            this.textXp.text = fighterTactic.CurrentLevelXpDisplay;
            float strength = fighterTactic.XpRelativeToLevel;
            float delta = fighterTactic.MaxXpRelativeToLevel;
            // The slider shows XP earned within the current level as a fraction of that level's
            // span, e.g. 30 of 120 gives 0.25.
            this.xPFill.value = strength / delta;
        }

        public void OnClick()
        {
            // The check keeps a click with no subscribers from throwing.
            if (OnSelect != null)
            {
                this.OnSelect(tacticId);
            }
        }
    }
}

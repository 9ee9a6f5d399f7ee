/*
 * Shows a popup listing the player's tactics that can be requested from the guild, and reports the
 * one chosen. Init builds one entry per eligible tactic and registers a back-button handler.
 * Picking an entry raises OnSelect, while the close or back button raises OnClose. Either path
 * destroys the panel, so each instance serves a single choice. OnDestroy unregisters the
 * back-button handler.
 */
namespace Pellabex.Quaneno
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;
    using TMPro;
    using Controller;

    public class GuildRequestTacticPanelView : MonoBehaviour
    {
        [SerializeField]
        private Button closeButton;

        [SerializeField]
        private RectTransform tacticContainer;

        [SerializeField]
        private TextMeshProUGUI textHeader;

        [SerializeField]
        private GameObject guildRequestTacticGO;

        public delegate void OnCloseEventHandler(GuildRequestTacticPanelView source);

        public delegate void OnSelectEventHandler(GuildRequestTacticPanelView source, string tacticId);

        public event OnCloseEventHandler OnClose;

        public event OnSelectEventHandler OnSelect;

        private List<GuildRequestTacticView> tacticViews = new List<GuildRequestTacticView>();

        public void Init()
        {
            textHeader.SetLocale("guild_request_panel_title");

            UserFighter userFighter = Global.User.Fighter;
            // A tactic is listed only when it is below max level, its SMTactic is Selectable and
            // its rarity does not exceed the "max_guild_tactic_request_rarity" config value. For
            // example, with a limit of 2 a rarity-3 tactic is skipped.
            foreach (FighterTactic fighterTactic in userFighter.tactics)
            {
                if (fighterTactic.IsMaxLevel)
                {
                    continue;
                }

                // Only allow selecting requestable tactics.
                SMTactic tactic = StaticModelManager.GetStaticModelObject<SMTactic>(fighterTactic.Id);
                if (!tactic.Selectable || tactic.Rarity.Rarity > KeyExtensions.ToConfig<int>("max_guild_tactic_request_rarity"))
                {
                    continue;
                }

                GameObject tacticGO = Instantiate(guildRequestTacticGO);
                GuildRequestTacticView tacticView = tacticGO.GetComponent<GuildRequestTacticView>();
                // Passing false keeps the prefab's local layout values instead of preserving its
                // world position under the container.
                tacticView.transform.SetParent(tacticContainer, false);

                // Add listeners
                tacticView.Init(fighterTactic.Id);
                tacticView.OnSelect += TacticViewOnSelect;
            }

            BackButtonManager.Register(OnBackButton, 2);
        }

        private void OnBackButton()
        {
            Close();
        }

        /// <summary>
        /// Listeners receive the tactic id before the panel destroys itself, so they must not rely
        /// on the panel afterwards.
        /// </summary>
        private void TacticViewOnSelect(string tacticId)
        {
            if (OnSelect != null)
            {
                OnSelect(this, tacticId);
            }

            Destroy(gameObject);
        }

        public void OnCloseButtonClick()
        {
            Close();
        }

        private void Close()
        {
            if (OnClose != null)
            {
                OnClose(this);
            }

            Destroy(gameObject);
        }

        private void OnDestroy()
        {
            foreach (GuildRequestTacticView tacticView in tacticViews)
            {
                tacticView.OnSelect -= TacticViewOnSelect;
            }
            // Pairs with the Register call in Init so the back handler does not outlive the panel.
            BackButtonManager.Unregister(OnBackButton);
        }
    }

}

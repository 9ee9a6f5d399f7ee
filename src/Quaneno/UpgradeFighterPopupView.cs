/*
 * Shows a level-up popup in which the fighter's max health and block capacity count up from the
 * previous level's values to the new level's. The nested Factory creates the view, calls Populate
 * with the level snapshot, and makes it the active view of the popup layer. Populate looks up both
 * levels' SMLevel records, writes the starting totals and the "+difference" labels, hides the
 * block panel when the previous level has no block, then builds and plays a tween chain. The chain
 * waits, counts health, then counts block if its panel is still active, and shows the OK button
 * when done.
 */
using Pellabex.Quaneno.Controller;
using Pellabex.UI;
using TMPro;
using UnityEngine;
using Zenject;

namespace Pellabex.Quaneno
{
    public class UpgradeFighterPopupView : PopupViewBase<UpgradeFighterPopupView.Data>
    {
        public class Data
        {
            public readonly int previousFighterXp;
            public readonly int newFighterXp;
            public readonly int previousFighterLevel;
            public readonly int newFighterLevel;

            public Data(int previousFighterXp, int newFighterXp, int previousFighterLevel, int newFighterLevel)
            {
                this.previousFighterXp = previousFighterXp;
                this.newFighterXp = newFighterXp;
                this.previousFighterLevel = previousFighterLevel;
                this.newFighterLevel = newFighterLevel;
            }
        }

        public class Factory : GameObjectFactory<UpgradeFighterPopupView>, IPopupViewFactory<Data>
        {
            [Inject("PopupLayer")]
            private IViewContainer popupLayerContainer;

            public void Create(Data data)
            {
                UpgradeFighterPopupView view = Create();
                view.Populate(data);

                popupLayerContainer.SetActiveView(view);
            }
        }

        [SerializeField]
        TextMeshProUGUI levelUpTitle;
        [SerializeField]
        TextMeshProUGUI fighterLevelText;

        [SerializeField]
        TextMeshProUGUI totalHealthText;
        [SerializeField]
        TextMeshProUGUI addedHealthText;

        [SerializeField]
        TextMeshProUGUI totalBlockText;
        [SerializeField]
        TextMeshProUGUI addedBlockText;

        [SerializeField]
        TextMeshProUGUI healthTitleText;
        [SerializeField]
        TextMeshProUGUI blockTitleText;
        [SerializeField]
        TextMeshProUGUI okButtonText;

        [SerializeField]
        private GameObject healthPanel;
        [SerializeField]
        private GameObject blockPanel;
        [SerializeField]
        private GameObject okButton;

        /// <summary>
        /// Seconds for each stat tween; with the one-second delay the chain lasts 2 s for health
        /// only, or 3 s when block is also tweened.
        /// </summary>
        private static float TWEEN_DURATION = 1.0f;

        private int newMaxHealth;
        private int newBlockCapacity;
        private int addedHealth;
        private int addedBlock;

        /// <summary>
        /// The tweens find these properties by the name strings in BuildStatTweens and write them
        /// through the public setters, so renaming them means changing those strings too.
        /// </summary>
        public int CurrentMaxHealth { get; set; }
        public int CurrentBlockCapacity { get; set; }

        GoTweenChain statTweenChain;

        public override void Populate(Data data)
        {
            levelUpTitle.SetLocale("level_up", true);
            fighterLevelText.text = data.newFighterLevel.ToString();

            // Both levels must have a record in the static model, because Health and BlockCapacity
            // are then read from them with no null check.
            SMLevel newLevel = (SMLevel)StaticModelManager.GetStaticModelObjectByProperty("Pellabex.Quaneno.SMLevel", "Level", data.newFighterLevel);
            SMLevel previousLevel = (SMLevel)StaticModelManager.GetStaticModelObjectByProperty("Pellabex.Quaneno.SMLevel", "Level", data.previousFighterLevel);

            healthTitleText.SetLocale("health_label", false);
            blockTitleText.SetLocale("block_label", false);

            CurrentMaxHealth = previousLevel.Health;
            newMaxHealth = newLevel.Health;

            CurrentBlockCapacity = previousLevel.BlockCapacity;
            newBlockCapacity = newLevel.BlockCapacity;
            // BuildStatTweens tests this panel's activeSelf, so hiding it here also means no block
            // tween is added, whatever the new level's block capacity is.
            if (CurrentBlockCapacity == 0)
            {
                blockPanel.gameObject.SetActive(false);
            }

            // SetStatText must run before the tweens start, because it takes the differences from
            // the starting values that the tweens then overwrite.
            SetStatText();
            BuildStatTweens();
        }

        private void SetStatText()
        {
            // For example, previous health 100 and new health 120 give the label "+20", while the
            // total starts at 100 and counts up to 120.
            addedHealth = newMaxHealth - CurrentMaxHealth;
            addedBlock = newBlockCapacity - CurrentBlockCapacity;

            totalHealthText.text = CurrentMaxHealth.ToString();
            addedHealthText.text = "+" + addedHealth.ToString();
            totalBlockText.text = CurrentBlockCapacity.ToString();
            addedBlockText.text = "+" + addedBlock.ToString();
        }

        public void BuildStatTweens()
        {
            // The chain's complete handler fires only after its last step, so the OK button
            // appears once every stat has finished counting.
            statTweenChain = new GoTweenChain();
            statTweenChain.setOnCompleteHandler((t) => OnStatTweenComplete(t));

            // Tween Health
            GoTween healthTween = Go.to(this, TWEEN_DURATION,
                new GoTweenConfig()
                .intProp("CurrentMaxHealth", newMaxHealth)
                .setEaseType(GoEaseType.QuadOut));
            // On each tween update the current interpolated value is copied into the total label,
            // so the number is seen counting up.
            healthTween.setOnUpdateHandler((t) => { SetHealthText(); });
            healthTween.setOnCompleteHandler((t) => OnHealthTweenComplete(t));

            // The delay goes in before the health tween, so counting starts one second after the
            // popup opens.
            statTweenChain.appendDelay(1.0f);
            statTweenChain.append(healthTween);

            // Tween Block
            if (blockPanel.gameObject.activeSelf)
            {
                // Appended after the health tween, so block counts only once health has finished.
                GoTween blockTween = Go.to(this, TWEEN_DURATION,
                new GoTweenConfig()
                .intProp("CurrentBlockCapacity", newBlockCapacity)
                .setEaseType(GoEaseType.QuadOut));
                blockTween.setOnUpdateHandler((t) => { SetBlockText(); });
                blockTween.setOnCompleteHandler((t) => OnBlockTweenComplete(t));

                statTweenChain.append(blockTween);
            }

            statTweenChain.play();
        }

        private void SetHealthText()
        {
            totalHealthText.text = CurrentMaxHealth.ToString();
        }

        private void OnHealthTweenComplete(AbstractGoTween tween)
        {
            // The finished tween is destroyed only when the handler receives one; a null tween is
            // ignored.
            if (tween != null)
                tween.destroy();
        }

        private void SetBlockText()
        {
            totalBlockText.text = CurrentBlockCapacity.ToString();
        }

        private void OnBlockTweenComplete(AbstractGoTween tween)
        {
            if (tween != null)
                tween.destroy();
        }

        private void OnStatTweenComplete(AbstractGoTween tween)
        {
            okButton.SetActive(true);

            if (tween != null)
                tween.destroy();
        }

        #region IView implementation
        public override void Initialise()
        {
        }

        public override void Activate()
        {
        }

        public override void Deactivate()
        {
        }
        #endregion

        private void Start()
        {
            // The handler stays registered while the popup exists; OnDestroy removes it so the
            // manager keeps no callback to a destroyed object.
            BackButtonManager.Register(OnBackButton, 3);
        }
        private void OnDestroy()
        {
            BackButtonManager.Unregister(OnBackButton);
        }

        private void OnBackButton()
        {
            OnClick();
        }

        public void OnClick()
        {
            // Destroying the object runs OnDestroy, which unregisters the back-button handler.
            GameObject.Destroy(gameObject);
        }
    }
}

/*
 * Builds and plays the card that shows one fight loot reward: a tactic, a piece of equipment or a
 * dye. Awake caches the front and back card materials, and Initialise must run after it to fill
 * those materials for the loot kind. SetDeathTrigger then ties the view to a fighter's death
 * effect. Animate runs either at once or when the burn ends, and it shows the card, calls Appear
 * and plays the hide particles once the card view raises Disappear.
 */
using Pellabex.Utils;
using TMPro;
using UnityEngine;

namespace Pellabex.Quaneno {
    public class FightLootView : MonoBehaviour {
        [SerializeField] private TextMeshPro quantity;
        [SerializeField] private GameObject dyeImage;
        [SerializeField] private SpriteRenderer dyeAImage;
        [SerializeField] private SpriteRenderer dyeBImage;
        [SerializeField] private SpriteRenderer equipmentCardImage;
        [SerializeField] private MeshRenderer frontRenderer;
        [SerializeField] private MeshRenderer backRenderer;
        [SerializeField] private ParticleSystem hideParticles;
        [SerializeField] private LootCardView cardView;
        /// <summary>
        /// These two are fetched in Awake and are written by every SetXCardBack/Front call, so
        /// Initialise before Awake would touch null materials.
        /// </summary>
        private Material frontCardMaterial;
        private Material backCardMaterial;
        private SMMapNodeLoot smMapNodeLoot;

        private DeathVfxTrigger deathTrigger;
        private GoTweenFlow flow;
        private Vector3 baseScale;
        /// <summary>
        /// Set in OnDestroy so a late Animate call, such as from a BurnComplete event, returns
        /// without touching the destroyed object.
        /// </summary>
        private bool destroyed;
        
        private void Awake() {
            frontCardMaterial = TacticCard3DMaterialApplier.GetCardMaterial(frontRenderer);
            backCardMaterial = TacticCard3DMaterialApplier.GetCardMaterial(backRenderer);
        }

        private void Start() {
            baseScale = new Vector3(0.8f, 0.8f, 0.8f);
        }

        private void OnDestroy() {
            if (flow != null) {
                flow.destroy();
            }

            destroyed = true;
        }
        
        /// <summary>
        /// Only one loot kind is shown, checked in the order tactic, equipment, dye. If all three
        /// are null, the view only resets its transform and hides the dye images. Clearing
        /// deathTrigger means a reused view waits for a new SetDeathTrigger before it animates.
        /// </summary>
        public void Initialise(SMMapNodeLoot smMapNodeLoot) {
            this.smMapNodeLoot = smMapNodeLoot;
            transform.localPosition = new Vector3(0f, 0.1f, 0f);
            transform.localRotation = Quaternion.identity;
            deathTrigger = null;
            
            HideDyesImages();
            
            if (smMapNodeLoot.Tactic != null) {
                SetTacticCardBack(smMapNodeLoot.Tactic);
                SetTacticCardFront(smMapNodeLoot.Tactic);
            } else if (smMapNodeLoot.Equipment != null) {
                SetEquipmentCardBack();
                SetEquipmentCardFront(smMapNodeLoot.Equipment);
                SetQuantityText(smMapNodeLoot.EquipmentXp);
            } else if (smMapNodeLoot.Dye != null) {
                SetDyeCardBack();
                HideCardFront();
                SetDyeImage(smMapNodeLoot.Dye.Color0, smMapNodeLoot.Dye.Color1);
            }
        }

        private void SetQuantityText(int amount) {
            // An amount of 25 shows as "+ 25".
            quantity.text = $"+ {amount}";
        }

        private void HideDyesImages() {
            dyeImage.SetActive(false);
        }

        private void SetDyeImage(float[] dyeColor0, float[] dyeColor1) {
            dyeImage.SetActive(true);
            // The alpha is always forced to 1, so only the colour channels come from the arrays.
            dyeAImage.color = ColorUtils.FromArray(dyeColor0, 1f);
            dyeBImage.color = ColorUtils.FromArray(dyeColor1, 1f);
        }

        private void HideCardFront() {
            frontCardMaterial.DisableKeyword(ShaderKeywords.CARD_ON);
        }

        private void SetEquipmentCardFront(SMEquipment equipment) {
            // Always takes the first level's image, so the equipment list must have at least one
            // level.
            Sprite sprite = equipment.Levels[0].Image.ToUnityAsset<Sprite>();
            equipmentCardImage.sprite = sprite;
        }

        private void SetTacticCardFront(SMTactic tactic) {
            frontCardMaterial.EnableKeyword(ShaderKeywords.CARD_ON);
            
            Sprite sprite = tactic.Icon.ToUnityAsset<Sprite>();
            
            TacticCard3DMaterialApplier.ApplyCardSprite(sprite, frontCardMaterial);
        }

        public void Hide() {
            gameObject.SetActive(false);
        }

        public void Animate(Vector3 position) {
            if (destroyed) {
                return;
            }
            
            gameObject.SetActive(true);
            transform.position = position;
            
            cardView.Appear();
            // The handler removes itself on first call, so each Animate plays the hide particles
            // once.
            cardView.Disappear += Animation_DisappearStart;
        }
        
        public void Animation_DisappearStart() {
            cardView.Disappear -= Animation_DisappearStart;
            hideParticles.Play();
        }

        private void SetTacticCardBack(SMTactic tactic) {
            backCardMaterial.EnableKeyword(ShaderKeywords.CARD_ON);

            string spriteAddress = null;
            // Any rarity outside 0 to 3 falls to the blank card back.
            switch (tactic.Rarity.Rarity) {
                case 0: // Common
                    spriteAddress = "cardback_common";
                    break;
                case 1: // Rare
                    spriteAddress = "cardback_rare";
                    break;
                case 2: // Epic
                    spriteAddress = "cardback_epic";
                    break;
                case 3: // Legendary
                    spriteAddress = "cardback_legendary";
                    break;
                default:
                    spriteAddress = "cardback_blank";
                    break;

            }   						
            Sprite sprite = spriteAddress.ToUnityAsset<Sprite>();
            
            TacticCard3DMaterialApplier.ApplyCardSprite(sprite, backCardMaterial);
        }
        
        private void SetEquipmentCardBack() {
            backCardMaterial.EnableKeyword(ShaderKeywords.CARD_ON);
            Sprite sprite = "cardback_equip".ToUnityAsset<Sprite>();
            TacticCard3DMaterialApplier.ApplyCardSprite(sprite, backCardMaterial);
        }
        
        private void SetDyeCardBack() {
            backCardMaterial.EnableKeyword(ShaderKeywords.CARD_ON);
            
            Sprite sprite = "cardback_dye".ToUnityAsset<Sprite>();
            
            TacticCard3DMaterialApplier.ApplyCardSprite(sprite, backCardMaterial);
        }

        public void SetDeathTrigger(DeathVfxTrigger deathTrigger) {
            this.deathTrigger = deathTrigger;
            deathTrigger.SetLootView();
            // Reparenting to the trigger's parent keeps the card in the same space as the dying
            // fighter.
            transform.SetParent(deathTrigger.transform.parent);
            // If the burn has already finished, no BurnComplete event will come, so the card
            // animates at once at the trigger's world position.
            if (deathTrigger.HasBurned) {
                Animate(deathTrigger.transform.position);
            } else {
                deathTrigger.BurnComplete += OnBurnComplete;
            }
        }

        private void OnBurnComplete(FighterView obj) {
            // Unsubscribing first keeps the handler from running again on a later burn of the same
            // trigger.
            deathTrigger.BurnComplete -= OnBurnComplete;
            Animate(deathTrigger.transform.position);
        }
    }
}

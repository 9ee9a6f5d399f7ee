/*
 * Shows one capsule reward slot as a UI element that follows its data's lock state. The nested
 * Factory creates the view and calls Initialize. Initialize loads the sprite, color map and
 * colors, applies the starting state and subscribes to a one-second tick. On each tick the data
 * flags are compared with the current state, and the view switches only on a change. ChangeState
 * shows the matching panel, moves the capsule image into it and sets up the pulse. OnDestroy
 * removes the tick handler, clicks go out through CapsuleClick, and Reveal shows the object with a
 * scale tween.
 */
using Pellabex.Assets;
using Pellabex.UI;
using Pellabex.Utils;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Pellabex.Quaneno
{
    public class CapsuleView : MonoBehaviour
    {
        public class Factory : GameObjectFactory<CapsuleView>
        {
            /// <summary>
            /// Using base.Create alone would leave Data unset and no state applied; this overload
            /// always initializes the view.
            /// </summary>
            public CapsuleView Create(CapsuleData capsuleData)
            {
                var capsuleView = base.Create();
                capsuleView.Initialize(capsuleData);
                return capsuleView;
            }
        }

        public delegate void CapsuleClickEventHandler(CapsuleView source);
        public event CapsuleClickEventHandler CapsuleClick;

        enum State
        {
            Locked,
            Unlocking,
            Unlocked
        }

        [SerializeField]
        CapsuleLockedState capsuleLockedState;
        [SerializeField]
        CapsuleUnlockingState capsuleUnlockingState;
        [SerializeField]
        CapsuleUnlockedState capsuleUnlockedState;
        [SerializeField]
        ImageColoriser capsuleImage;
        [SerializeField]
        GumPulse gumPulse;

        State state;

        public CapsuleData Data { get; private set; }

        public bool IsHidden { get { return !gameObject.activeSelf; } }

        public void Initialize(CapsuleData capsuleData)
        {
            Data = capsuleData;
            name = capsuleData.SmReward.Id;
            LoadCapsuleAsset(capsuleData.SmReward, capsuleData.RewardData.rank);

            // If no flag is true, no state is applied and state keeps its default, Locked, so a
            // later tick with IsLocked true will not call ChangeState.
            if(Data.IsLocked)
            {
                ChangeState(State.Locked);
            }
            else if(Data.IsUnlocking)
            {
                ChangeState(State.Unlocking);
            }
            else if(Data.IsUnlocked)
            {
                ChangeState(State.Unlocked);
            }

            // TimeManager holds this handler until OnDestroy removes it.
            TimeManager.Instance.OnOneSecondTick += UpdateCapsuleState;
        }

        void UpdateCapsuleState()
        {
            // Flags are checked in the order locked, unlocking, unlocked, and the state comparison
            // means ChangeState runs only on a transition, not every second.
            if(Data.IsLocked && state != State.Locked)
            {
                ChangeState(State.Locked);
            }    
			else if(Data.IsUnlocking && state != State.Unlocking)
            {
                ChangeState(State.Unlocking);
            }
            else if(Data.IsUnlocked && state != State.Unlocked)
            {
                ChangeState(State.Unlocked);
            }
		}

        private void LoadCapsuleAsset(SMReward smReward, int rank)
        {
            // The Image must sit on the same object as capsuleImage; otherwise GetComponent
            // returns null and setting the sprite throws.
            var crateImage = capsuleImage.GetComponent<Image>();

            // sprite
            crateImage.sprite = CrateAssetBuilder.GetSmallSprite(smReward, rank);
            crateImage.SetNativeSize();

            // colormaps
            var colorMap = AssetManager.GetUnityAsset<Texture>(smReward.ColorMapSmall.Id);
            capsuleImage.SetMaps(colorMap, colorMap);

            // color0-3
            var color0 = new Color(smReward.ColorPrimary0[0], smReward.ColorPrimary0[1], smReward.ColorPrimary0[2]);
            var color1 = new Color(smReward.ColorPrimary1[0], smReward.ColorPrimary1[1], smReward.ColorPrimary1[2]);
            // color0 fills the first, third and fourth slots, and color1 only the second.
            capsuleImage.SetColors(color0, color1, color0, color0);
        }

        void ChangeState(State state)
        {
            this.state = state;
            // All three panels are hidden first, so afterwards only the chosen one is visible,
            // whatever the previous state was.
            capsuleLockedState.Hide();
            capsuleUnlockingState.Hide();
            capsuleUnlockedState.Hide();
            switch(state)
            {
                case State.Locked:
                    capsuleLockedState.Activate(Data);
                    // The image is moved into the active panel, so it shows and hides with it; as
                    // first sibling it draws behind the panel's other children, and in Unlocked it
                    // is the last sibling, so it draws on top.
                    capsuleImage.transform.SetParent(capsuleLockedState.transform);
                    capsuleImage.transform.SetAsFirstSibling();
                    gumPulse.enabled = false;
                    break;
                case State.Unlocking:
                    capsuleUnlockingState.Activate(Data);
                    capsuleImage.transform.SetParent(capsuleUnlockingState.transform);
                    capsuleImage.transform.SetAsFirstSibling();
                    // While unlocking, the pulse only rotates the image; when unlocked it moves
                    // and scales without rotating, and when locked it is disabled.
                    gumPulse.moveEnabled = false;
                    gumPulse.scaleEnabled = false;
                    gumPulse.rotateEnabled = true;
                    gumPulse.enabled = true;
                    break;
                case State.Unlocked:
                    capsuleUnlockedState.Activate(Data);
                    capsuleImage.transform.SetParent(capsuleUnlockedState.transform);
                    capsuleImage.transform.SetAsLastSibling();
                    gumPulse.moveEnabled = true;
                    gumPulse.scaleEnabled = true;
                    gumPulse.rotateEnabled = false;
                    gumPulse.enabled = true;
                    break;
            }
            // SetParent keeps the world scale by default and can change the local scale, so the
            // scale is reset to one after every switch.
            capsuleImage.transform.localScale = Vector3.one;
        }

        void OnDestroy()
        {
            TimeManager.Instance.OnOneSecondTick -= UpdateCapsuleState;
        }

        public void OnClick()
        {
            // With no subscribers a click does nothing.
            if(CapsuleClick != null)
            {
                CapsuleClick(this);
            }
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void Reveal()
        {
            gameObject.SetActive(true);
            // The view grows from scale (0.2, 0.2, 1) to its current scale over a quarter second,
            // and BackOut easing overshoots slightly before settling.
            var tween = GetComponent<RectTransform>().scaleFrom(0.25f, new Vector3(0.2f, 0.2f, 1f), false);
            tween.easeType = GoEaseType.BackOut;
        }
    }
}

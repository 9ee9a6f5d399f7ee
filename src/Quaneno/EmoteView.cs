/*
 * Drives an in-match emote panel: a click on the panel slides the container open, with the buttons
 * and then the mute icon animating in one after another, or slides it closed. Initialize must run
 * before emotes are shown, since it stores both fighters, sets up both display views, binds the
 * four buttons to the user's emotes by slot index and places the container at its closed x. Each
 * emote is looked up in the static model and shown as a sprite when it has an image, otherwise as
 * its localised description. Incoming emotes are routed to the user or opponent display by user
 * id, and the mute flag suppresses only the opponent's. FinalizeAll removes the button handlers
 * that Initialize attached.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using Pellabex.Assets;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
	public class EmoteView : MonoBehaviour, IPointerClickHandler
	{
		/// <summary>
		/// Initialize reads buttons[0] to buttons[3], so the array needs at least this many
		/// entries, and emotes whose slot index falls outside 0 to 3 are never bound.
		/// </summary>
		private const int SIZE = 4;
		/// <summary>
		/// Anchored x of the container when closed and when open; the open and close tweens move
		/// between these values and keep the current y.
		/// </summary>
		private const float CLOSED_POSITION_X = 75.0f;
		private const float OPEN_POSITION_X = -20.0f;

        [SerializeField]
        RectTransform containerRectTransform;
        [SerializeField]
        GameObject emoteButtonContainer;
        [SerializeField]
        EmoteDisplayView userEmoteDisplayView;
        [SerializeField]
        EmoteDisplayView opponentEmoteDisplayView;
        [SerializeField]
        EmoteButton[] buttons;
        [SerializeField]
        Image muteEmoteButtonImage;
        [SerializeField]
        Sprite emotesOffSprite;
        [SerializeField]
        Sprite emotesOnSprite;

        Enjin.Fighter userFighter;
        Enjin.Fighter opponentFighter;

		Vector2 startPosition;

        GoTweenFlow openTweenFlow;

		/// <summary>
		/// Only opponent emotes are affected; the user's own emotes always display.
		/// </summary>
		bool muteEmotes;

        public delegate void EmoteClickHandler(string emoteId);
        public event EmoteView.EmoteClickHandler OnEmote;

		private void Awake()
		{
			// The icon is synced right away so it matches the unmuted state from the first frame.
			muteEmotes = false;
			ToggleMuteEmoteImage();
            userEmoteDisplayView.Hide();
            opponentEmoteDisplayView.Hide();
        }

		public void OnPointerClick(PointerEventData eventData)
		{
			// Open or closed is read from the button container's active flag, not from the
			// container's position.
			if(!emoteButtonContainer.activeSelf)
			{
				Open();
			}
			else
			{
				Close();
			}
		}

		private void Open()
		{
            // A new flow is built on each open; time-scale independent updates keep it running
            // even when game time is slowed or paused.
            openTweenFlow = new GoTweenFlow(new GoTweenCollectionConfig().setUpdateType(GoUpdateType.TimeScaleIndependentUpdate));

            // Any close tween still running on the container is stopped first so the two tweens do
            // not fight over its position.
            Go.killAllTweensWithTarget(containerRectTransform);
            GoTween containerFromTween = Go.to(containerRectTransform, 0.15f, new GoTweenConfig()
                .vector2Prop("anchoredPosition", new UnityEngine.Vector2(OPEN_POSITION_X, containerRectTransform.anchoredPosition.y))
                .setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
                .setEaseType(GoEaseType.QuadOut)
            );
            openTweenFlow.insert(0, containerFromTween);

            // Emote buttons
            for (int i = 0; i < buttons.Length; i++)
			{
                EmoteButton emoteButton = buttons[i];
                RectTransform emoteButtonRectTransform = emoteButton.GetComponent<RectTransform>();
                // Go.from animates from the given value to the button's current position, so each
                // button slides in from (0, -67).
                GoTween emoteButtonFromTween = Go.from(emoteButtonRectTransform, 0.15f, new GoTweenConfig()
                    .vector2Prop("anchoredPosition", new UnityEngine.Vector2(0.0f, -67.0f))
                    .setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
                    .setEaseType(GoEaseType.QuadOut)
                );
                // Staggered starts: button i begins at 0.05 + 0.1 * i seconds, so with four
                // buttons at 0.05, 0.15, 0.25 and 0.35.
                openTweenFlow.insert(0.05f + (i * 0.1f), emoteButtonFromTween);
            }

            // Mute button
            RectTransform rt = muteEmoteButtonImage.gameObject.GetComponent<RectTransform>();
            GoTween muteEmoteButtonFromTween = Go.from(rt, 0.15f, new GoTweenConfig()
                .vector2Prop("anchoredPosition", new UnityEngine.Vector2(60.0f, 25.0f))
                .setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
                .setEaseType(GoEaseType.QuadOut)
            );
            // The mute icon starts right after the last button; with four buttons that is 0.45
            // seconds.
            openTweenFlow.insert(0.05f + (buttons.Length * 0.1f), muteEmoteButtonFromTween);

            openTweenFlow.setOnCompleteHandler(OnOpenTweenFlowComplete);
            openTweenFlow.play();
			emoteButtonContainer.SetActive(true);
		}

        private void OnOpenTweenFlowComplete(AbstractGoTween tween)
        {
            // The finished flow is destroyed; Open always builds a fresh one, so it is never
            // replayed.
            tween.destroy();
        }

		private void Close()
		{
            Go.killAllTweensWithTarget(containerRectTransform);
            GoTween containerToTween = Go.to(containerRectTransform, 0.15f, new GoTweenConfig()
                .vector2Prop("anchoredPosition", new UnityEngine.Vector2(CLOSED_POSITION_X, containerRectTransform.anchoredPosition.y))
                .setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
                .setEaseType(GoEaseType.QuadOut)
            );

            // The buttons vanish at once while the container slides back, so the next click sees
            // the panel as closed and opens it.
            emoteButtonContainer.SetActive(false);
        }

        public void ShowEmote(int userId, string emoteId)
        {
            Sprite emoteSprite = GetEmoteSprite(emoteId);

            // Emotes without an image fall back to their text description.
            if(emoteSprite != null)
            {
                // The two id checks run independently, so a matching id shows on whichever display
                // belongs to that fighter.
                if(userId == userFighter.User.Id)
                {
                    userEmoteDisplayView.Show(emoteSprite);
                }

                if(userId == opponentFighter.User.Id && !muteEmotes)
                {
                    opponentEmoteDisplayView.Show(emoteSprite);
                }
            }
            else
            {
                ShowEmoteText(userId, emoteId);
            }
        }

        public void ShowEmoteText(int userId, string emoteId)
        {
            // The same localised description is fetched for whichever display matches.
            string descriptionStringId = StaticModelManager.GetStaticModelObject<SMEmote>(emoteId).Description.Id;

			if(userId == userFighter.User.Id)
            {
                userEmoteDisplayView.Show(LocalisationManager.GetLocale(descriptionStringId));
            }

            if(userId == opponentFighter.User.Id && !muteEmotes)
            {
                opponentEmoteDisplayView.Show(LocalisationManager.GetLocale(descriptionStringId));
            }
        }

        public void ToggleMuteEmotes()
		{
			// Toggling mute also closes the panel.
			muteEmotes = !muteEmotes;
			ToggleMuteEmoteImage();
			Close();
		}

		private void ToggleMuteEmoteImage()
		{
			// While muted the icon shows emotesOnSprite, and emotesOffSprite otherwise.
			muteEmoteButtonImage.sprite = muteEmotes ? emotesOnSprite : emotesOffSprite;
		}			

		public void Initialize(Enjin.Fighter userFighter, Enjin.Fighter opponentFighter, Transform userView, Transform opponentView, Camera uiCamera, List<FighterEmote> userEmotes, bool flipFighters)
        {
            this.userFighter = userFighter;
            this.opponentFighter = opponentFighter;

            userEmoteDisplayView.Initialize(userFighter, userView, uiCamera, flipFighters);
            opponentEmoteDisplayView.Initialize(opponentFighter, opponentView, uiCamera, flipFighters);

			emoteButtonContainer.SetActive(false);

			for(int i = 0; i < SIZE; i++)
			{
				// If several emotes share an index, the first one wins; a slot with no emote gets
				// an empty button.
				FighterEmote fighterEmote = userEmotes.FirstOrDefault(e => e.index == i);

                EmoteButton emoteButton = buttons[i];

                if(fighterEmote != null)
				{
                    Sprite emoteSprite = GetEmoteSprite(fighterEmote.id);

                    if (emoteSprite != null)
                    {
                        emoteButton.Initialize(fighterEmote.id, GetEmoteSprite(fighterEmote.id));
                    }
					else
                    {
                        // Use text description instead
                        emoteButton.Initialize(fighterEmote.id, GetEmoteDescription(fighterEmote.id));
                    }

                    // Only filled slots subscribe; FinalizeAll unsubscribes every button, which
                    // has no effect on empty ones.
                    emoteButton.EmoteSelected += OnEmoteSelected;
				}
				else
                {
                    emoteButton.InitializeEmpty();
				}
			}

			// Snapped straight to the closed x without a tween.
			containerRectTransform.anchoredPosition = new UnityEngine.Vector2(CLOSED_POSITION_X, containerRectTransform.anchoredPosition.y);
		}

        private string GetEmoteDescription(string emoteId)
        {
            SMEmote emote = StaticModelManager.GetStaticModelObject<SMEmote>(emoteId);
            return LocalisationManager.GetLocale(emote.Description.Id);
        }

        private void OnEmoteSelected(EmoteButton source)
        {
            // Listeners are notified before the panel closes.
            if(OnEmote != null)
			{
                OnEmote(source.EmoteId);
            }

            emoteButtonContainer.SetActive(false);
			Close();
        }

		/// <summary>
		/// Unlike ShowEmote, this path ignores user ids.
		/// </summary>
		public void ShowUserEmote(string emoteId)
		{
            Sprite emoteSprite = GetEmoteSprite(emoteId);

            if (emoteSprite != null)
            {
                userEmoteDisplayView.Show(emoteSprite);
            }
			else
			{
                userEmoteDisplayView.Show(GetEmoteDescription(emoteId));
            }
		}

		/// <summary>
		/// Unlike ShowEmote, this bypasses the mute flag, so the opponent's emote is shown even
		/// when muted.
		/// </summary>
		public void ShowOpponentEmote(string emoteId)
		{
            Sprite emoteSprite = GetEmoteSprite(emoteId);

            if (emoteSprite != null)
            {
                opponentEmoteDisplayView.Show(emoteSprite);
            }
            else
            {
                opponentEmoteDisplayView.Show(GetEmoteDescription(emoteId));
            }
        }

        /// <summary>
        /// Show reactivates only the root object, so the buttons and mute icon stay inactive after
        /// this until something reactivates them.
        /// </summary>
        public void Hide()
        {
            gameObject.SetActive(false);

            for(int i = 0; i < buttons.Length; i++)
			{
				EmoteButton emoteButton = buttons[i];
				emoteButton.gameObject.SetActive(false);
			}

			muteEmoteButtonImage.gameObject.SetActive(false);
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

		public void FinalizeAll()
		{
			foreach(EmoteButton emoteButton in buttons)
			{
                emoteButton.EmoteSelected -= OnEmoteSelected;
            }
        }

        private Sprite GetEmoteSprite(string emoteId)
        {
            SMEmote emote = StaticModelManager.GetStaticModelObject<SMEmote>(emoteId);

            // A null return tells callers to use the text description instead.
            if(emote.Image == null)
            {
                return null;
            }

            return AssetManager.GetUnityAsset<Sprite>(emote.Image.Id);
        }

        /// <summary>
        /// Left is bound to the user's display and right to the opponent's.
        /// </summary>
        public void EnableCutsceneMode(Transform left, Transform right)
		{
			userEmoteDisplayView.EnableCutsceneMode(left);
			opponentEmoteDisplayView.EnableCutsceneMode(right);
		}

		public void DisableCutsceneMode()
		{
			userEmoteDisplayView.DisableCutsceneMode();
			opponentEmoteDisplayView.DisableCutsceneMode();
		}
    }
}

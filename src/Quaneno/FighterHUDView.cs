/*
 * Shows one fighter's name, rank, level, health bar, special bar, hit counter and round result
 * icons during a fight. Initialize binds the view to a Fighter and a Fight, subscribes to their
 * events and seeds the cached health and special values. Update does nothing until then, because
 * it is gated on fighter being non-null. After that, Update polls the fighter every frame and
 * refreshes a bar only when its value differs from the cached one. A health drop also shakes the
 * health bar. The Fighter events switch the charged-special visuals on and off, and Update scrolls
 * them while specialCharged is set.
 */
using Pellabex.Assets;
using Pellabex.Utils;
using Pellabex.Quaneno.Enjin;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Pellabex.Quaneno
{
	public class FighterHUDView : MonoBehaviour
	{
		public TextMeshProUGUI nameText;
		public RectTransform healthBar;
		public RectTransform specialBar;
		public Image healthBarBackground;
		public Slider healthBarDelayedFill;
		public Slider healthBarFill;
		public TextMeshProUGUI healthTotal;
		public Image specialBarBackground;
		public Slider specialBarFill;
		public Image specialBarChargedFill;
		public Image specialBarForeground;
		public Image rankIcon;
		public TextMeshProUGUI rankNumber;
		public TextMeshProUGUI levelText;
		public GumPulse pulseEffect;
		public MoveStackView moveStackView;
		public ResultIconView result0;
		public ResultIconView result1;
		public ResultIconView result2;
		public GameObject hitCounter;
		public TextMeshProUGUI hitCounterText;
		public TextMeshProUGUI hitCounterTitle;
		public GameObject resultContainer;

		/// <summary>
		/// Next result icon slot used by SetResult; Initialize resets it to 0.
		/// </summary>
		private int resultIndex;
		private Fighter fighter;
		private Fight fight;

		/// <summary>
		/// lastHealth and lastSpecialPoints are what Update compares the fighter against to detect
		/// a change.
		/// </summary>
		private int lastHealth;
		private int lastSpecialPoints;
		/// <summary>
		/// Tween handles are kept so a newer tween can replace a running one and FinalizeAll can
		/// remove them.
		/// </summary>
		private Tween healthFillTween;
		private Tween specialFillTween;
		private bool specialCharged;

		private bool left;

		private bool specialBarActive;

		/// <summary>
		/// A shake lasts 0.3 seconds, and its radius is DEFAULT_SHAKE times the health lost, so
		/// losing 20 points gives a radius of 1.0.
		/// </summary>
		private const float MAX_SHAKE_DURATION = 0.3f;
		private const float DEFAULT_SHAKE = 0.05f;
		private const float DECREASE_FACTOR = 1.0f;

		/// <summary>
		/// The resting position of the health bar, captured in Initialize; shakes offset around it
		/// and restore it.
		/// </summary>
		private Vector2 originalPosition;
		private float shakeDuration;
		private float shakeAmount;

		/// <summary>
		/// The rainbow foreground moves this many units on its first frame, then 0.1 more on each
		/// later frame (5, 5.1, 5.2, ...).
		/// </summary>
		private const float SPECIAL_BAR_FOREGROUND_START_SPEED = 5f;
		private const float SPECIAL_BAR_FOREGROUND_SPEED_INC = 0.1f;
		private float specialBarForegroundSpeed;

		/// <summary>
		/// Set only by ShowSpecialBar and HideSpecialBar so they toggle the object only on a
		/// change; DisableCutsceneMode also reads it.
		/// </summary>
		private bool specialBarHidden;
		/// <summary>
		/// Captured once so repeated SetSpecialBarWidth calls scale from the unscaled size, not
		/// from the last scaled one.
		/// </summary>
		private Vector2? originalSpecialBarSizeDelta;
		private float initialHealthBarBackgroundWidth;
		private float initialHealthBarDelayedFillWidth;
		private float initialHealthBarFillWidth;

		public void Initialize(Fighter fighter, Fight fight, bool left, bool showActiveTactic)
		{
			// Detaches from the previous fighter and fight before rebinding, so a reinitialized
			// view neither double-subscribes nor reacts to the old pair. Both are always assigned
			// together below.
			if (this.fighter != null)
			{
				this.fighter.OnSpecialFull -= Fighter_OnSpecialFull;
				this.fighter.OnTacticFinished -= Fighter_OnTacticFinished;
				this.fighter.OnResetForRound -= Fighter_OnResetForRound;
				this.fight.OnCutsceneTriggered -= Fight_OnCutsceneTriggered;
				this.fight.OnCutsceneFinished -= Fight_OnCutsceneFinished;
				this.fight.OnRoundFinished -= Fight_OnRoundFinished;
				this.fighter.OnResetSpecial -= Fighter_OnResetSpecial;
			}

			this.fighter = fighter;
			this.fight = fight;
			this.left = left;

			fighter.OnSpecialFull += Fighter_OnSpecialFull;
			fighter.OnTacticFinished += Fighter_OnTacticFinished;
			fighter.OnResetForRound += Fighter_OnResetForRound;
			fight.OnCutsceneTriggered += Fight_OnCutsceneTriggered;
			fight.OnCutsceneFinished += Fight_OnCutsceneFinished;
			fight.OnRoundFinished += Fight_OnRoundFinished;
			fighter.OnResetSpecial += Fighter_OnResetSpecial;

			nameText.text = fighter.Name.ToUpper();
			hitCounterTitle.SetLocale("fight_hit_label", true);

			// Rank and level are set only when the user has a fighter; otherwise rank visibility
			// is left as it was.
			if (fighter.User.Fighter != null)
			{
				if (Global.TutorialComplete)
				{
					SMRank rank = fighter.User.Fighter.GetRankSM();
					rankIcon.sprite = AssetManager.GetUnityAsset<Sprite>(rank.IconSmall.Id);
					rankNumber.text = rank.Rank.ToString();
					levelText.SetLocale("level_short_label", false, new LocaleParam(fighter.User.Fighter.Level.ToString()));

					ShowRank();
				}
				else
				{
					HideRank();
				}
			}

			// Seeding these stops the first Update from treating the starting values as a change
			// and shaking the bar.
			lastHealth = fighter.HealthPoints;
			lastSpecialPoints = fighter.SpecialPoints;

			moveStackView.Initialize(fighter, left, showActiveTactic);

			shakeDuration = 0.0f;
			shakeAmount = DEFAULT_SHAKE;
			originalPosition = healthBar.anchoredPosition;

			if (initialHealthBarBackgroundWidth == 0) initialHealthBarBackgroundWidth = healthBarBackground.GetComponent<RectTransform>().sizeDelta.x;
			if (initialHealthBarDelayedFillWidth == 0) initialHealthBarDelayedFillWidth = healthBarDelayedFill.GetComponent<RectTransform>().sizeDelta.x;
			if (initialHealthBarFillWidth == 0) initialHealthBarFillWidth = healthBarFill.GetComponent<RectTransform>().sizeDelta.x;

			// Needs this.fighter, so it must come after the assignment above.
			SetSpecialBarWidth();

			UpdateHealthFill();
			UpdateSpecialFill();

			resultIndex = 0;
			specialCharged = false;
			specialBarForegroundSpeed = SPECIAL_BAR_FOREGROUND_START_SPEED;
		}

		private void Fighter_OnResetSpecial()
		{
			ResetSpecial();
		}

		private void Fight_OnRoundFinished(bool fightFinished, int winnerIndex, ResultIconViewType type)
		{
		}

		private void Fight_OnCutsceneFinished()
		{
		}

		private void Fight_OnCutsceneTriggered(Fighter fighter, string cutsceneId)
		{
		}

		private void ShowSpecialBar()
		{
			if (specialBarHidden)
			{
				specialBarHidden = false;
				specialBar.gameObject.SetActive(true);
			}
		}

		public void SetName(string name)
		{
			nameText.text = name.ToUpper();
		}

		private void HideSpecialBar()
		{
			if (!specialBarHidden)
			{
				specialBarHidden = true;
				specialBar.gameObject.SetActive(false);
			}
		}

		public void ShowRank()
		{
			rankIcon.gameObject.SetActive(true);
			rankNumber.gameObject.SetActive(true);
		}

		public void HideRank()
		{
			rankIcon.gameObject.SetActive(false);
			rankNumber.gameObject.SetActive(false);
		}

		private void Fighter_OnResetForRound()
		{
			ResetSpecial();
		}

		private void Fighter_OnTacticFinished(Fighter fighter, Tactic tactic)
		{
			// Special used
			if (tactic.Special)
			{
				ResetSpecial();
			}
		}

		private void Fighter_OnSpecialFull(Fighter fighter)
		{
			specialBarChargedFill.gameObject.SetActive(true);
			specialBarForeground.gameObject.SetActive(true);

			specialCharged = true;
			specialBarActive = true;
		}

		/// <summary>
		/// Width scales with SpecialMaxPoints over 1000 and the height is kept; a 400-wide bar with
		/// a maximum of 500 points becomes 200 wide.
		/// </summary>
		private void SetSpecialBarWidth()
		{
			if (!originalSpecialBarSizeDelta.HasValue)
			{
				originalSpecialBarSizeDelta = specialBar.sizeDelta;
			}

			float newWidth = originalSpecialBarSizeDelta.Value.x * (fighter.SpecialMaxPoints / 1000f);
			specialBar.sizeDelta = new Vector2(newWidth, originalSpecialBarSizeDelta.Value.y);
		}

		/// <summary>
		/// Reached from three events: a special reset, a round reset, and a finished tactic that
		/// was a special.
		/// </summary>
		private void ResetSpecial()
		{
			specialBarChargedFill.gameObject.SetActive(false);
			specialBarForeground.gameObject.SetActive(false);

			specialCharged = false;
			specialBarActive = false;
		}

		/// <summary>
		/// Shown only for combos of two or more hits; a count of 0 or 1 hides it.
		/// </summary>
		private void UpdateHitCounter()
		{
			if (fighter.HitCount > 1)
			{
				hitCounterText.text = string.Empty + fighter.HitCount;
				hitCounter.SetActive(true);
			}
			else
			{
				hitCounter.SetActive(false);
			}
		}

		/// <summary>
		/// Fills result0, result1, result2 in call order; past the third call the index still grows
		/// but no icon is set.
		/// </summary>
		public void SetResult(ResultIconViewType type)
		{
			switch (resultIndex)
			{
				case 0:
					result0.SetIcon(type, false);
					break;

				case 1:
					result1.SetIcon(type, false);
					break;

				case 2:
					result2.SetIcon(type, false);
					break;
			}

			resultIndex++;
		}

		private void UpdateHealthFill()
		{
			healthTotal.text = fighter.HealthPoints.ToString();

			// set health bar fill to a minimum 1% so that it doesn't default to the colored background
			float healthFillAmount = fighter.HealthPoints > 0 ? 0.01f + (0.99f * fighter.HealthPoints) / fighter.InitialHealthPoints : 0;
			healthBarFill.value = healthFillAmount;


			// The main fill jumps straight to the new value, and the delayed fill tweens toward
			// it, so the delayed bar trails behind and shows recent damage. The old tween is
			// removed first so two tweens never drive the same value.
			if (healthFillTween != null)
			{
				TweenSystem.RemoveTween(healthFillTween);
			}

			healthFillTween = new Tween(healthBarDelayedFill, "value", healthFillAmount, 30, TweenFunction.Linear, 0);
			TweenSystem.AddTween(healthFillTween);
		}

		private void StartHealthBarShake(float healthLoss)
		{
			shakeDuration = MAX_SHAKE_DURATION;
			shakeAmount = DEFAULT_SHAKE * healthLoss;
		}

		/// <summary>
		/// Runs only while the fight is not paused. The remaining time counts down in seconds via
		/// Time.deltaTime; once it reaches zero the bar snaps back to originalPosition.
		/// </summary>
		private void UpdateHealthBarShake()
		{
			if (shakeDuration > 0)
			{
				healthBar.anchoredPosition = originalPosition + Random.insideUnitCircle * shakeAmount;
				shakeDuration -= Time.deltaTime * DECREASE_FACTOR;
			}
			else
			{
				shakeDuration = 0.0f;
				healthBar.anchoredPosition = originalPosition;
			}
		}

		private void UpdateSpecialFill()
		{
			// The cast keeps the division in floating point; 750 of 1000 points gives 0.75.
			float specialFillAmount = (float)fighter.SpecialPoints / fighter.SpecialMaxPoints;

			if (specialFillTween != null)
			{
				TweenSystem.RemoveTween(specialFillTween);
			}

			specialFillTween = new Tween(specialBarFill, "value", specialFillAmount, 30, TweenFunction.Linear, 0);
			TweenSystem.AddTween(specialFillTween);

			UpdateSpecialPulseEffect();
		}

		private void UpdateSpecialPulseEffect()
		{
			if (fighter.SpecialPoints >= fighter.SpecialMaxPoints)
			{
				// The check avoids setting enabled again on every full-bar update.
				if (!pulseEffect.enabled)
				{
					pulseEffect.enabled = true;
				}
			}
			else
			{
				pulseEffect.enabled = false;
			}
		}

		/// <summary>
		/// Slides the foreground left by a speed that grows each frame. Once its x, read before
		/// this frame's move, is past minus the bar width plus the image width, it jumps back to 0
		/// and the speed resets to 5.
		/// </summary>
		private void UpdateRainbowFlash()
		{
			RectTransform rainbowImageTransform = specialBarForeground.GetComponent<RectTransform>();
			Vector2 ledPosition = rainbowImageTransform.anchoredPosition;
			rainbowImageTransform.anchoredPosition = new Vector2(ledPosition.x - specialBarForegroundSpeed, ledPosition.y);
			specialBarForegroundSpeed += SPECIAL_BAR_FOREGROUND_SPEED_INC;
			if (ledPosition.x < (specialBar.sizeDelta.x + rainbowImageTransform.sizeDelta.x) * (-1))
			{
				rainbowImageTransform.anchoredPosition = new Vector2(0, ledPosition.y);
				specialBarForegroundSpeed = SPECIAL_BAR_FOREGROUND_START_SPEED;
			}
		}

		/// <summary>
		/// Helps avoid issues caused by Tweens getting hit with a Time scale of 0
		/// </summary>
		public void FinalizeAll()
		{
			if (healthFillTween != null)
			{
				TweenSystem.RemoveTween(healthFillTween);
			}

			if (specialFillTween != null)
			{
				TweenSystem.RemoveTween(specialFillTween);
			}

			moveStackView.FinalizeAll();
		}

		public void ShowMoveStack()
		{
			moveStackView.Show();
		}

		public void HideMoveStack()
		{
			moveStackView.Hide();
		}

		/// <summary>
		/// Runs in this order each frame: health, special bar, rainbow scroll, shake, hit counter.
		/// </summary>
		private void Update()
		{
			if (fighter != null)
			{
				if (fighter.HealthPoints != lastHealth)
				{
					if (fighter.HealthPoints < lastHealth)
					{
						StartHealthBarShake(lastHealth - fighter.HealthPoints);
					}

					lastHealth = fighter.HealthPoints;
					UpdateHealthFill();
				}

				// lastSpecialPoints is not updated while specials are disabled, so the first
				// enabled frame still refreshes the fill if the points changed meanwhile.
				if (fight.SpecialsEnabled)
				{
					ShowSpecialBar();
					if (fighter.SpecialPoints != lastSpecialPoints)
					{
						lastSpecialPoints = fighter.SpecialPoints;
						UpdateSpecialFill();
					}
				}
				else
				{
					HideSpecialBar();
				}

				if (specialCharged)
				{
					UpdateRainbowFlash();
				}

				if (!fight.IsPaused)
				{
					UpdateHealthBarShake();
				}
				UpdateHitCounter();
			}
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}

		public void Show()
		{
			gameObject.SetActive(true);
		}

		/// <summary>
		/// Leaves only the health bar visible. On first appearance the HUD starts at y = 120 and
		/// eases elastically to (0, -5) over one second.
		/// </summary>
		public void ShowHealthBar(bool firstAppearance = false)
		{
			levelText.gameObject.SetActive(false);
			rankIcon.gameObject.SetActive(false);
			specialBar.gameObject.SetActive(false);
			nameText.gameObject.SetActive(false);
			resultContainer.gameObject.SetActive(false);
			gameObject.SetActive(true);

			if (firstAppearance)
			{
				var currentPosition = GetComponent<RectTransform>().anchoredPosition;
				GetComponent<RectTransform>().anchoredPosition = new Vector2(currentPosition.x, 120.0f);
				var tween = Go.to(GetComponent<RectTransform>(), 1.0f,
					new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(0.0f, -5.0f), false)
					.setEaseType(GoEaseType.ElasticOut));
				tween.play();
			}
		}
		
		public void ShowResultIcons()
		{
			resultContainer.gameObject.SetActive(true);
		}

		public void UpdateUserName(string username)
		{
			nameText.text = username.ToUpper();
		}

		public void ShowUserName()
		{
			nameText.gameObject.SetActive(true);
		}

		/// <summary>
		/// Hides the combat-only widgets; name and health stay as they are.
		/// </summary>
		public void EnableCutsceneMode()
		{
			specialBar.gameObject.SetActive(false);
			moveStackView.gameObject.SetActive(false);
			resultContainer.gameObject.SetActive(false);
			hitCounter.gameObject.SetActive(false);
		}

		/// <summary>
		/// The hit counter is turned on here regardless of the count, but the next Update resets it
		/// through UpdateHitCounter.
		/// </summary>
		public void DisableCutsceneMode()
		{
			nameText.gameObject.SetActive(true);

			// condition exists to avoid showing the special bar after the user's player wins the intro fight
			if(!specialBarHidden)
			{
				specialBar.gameObject.SetActive(true);
			}

			moveStackView.gameObject.SetActive(true);
			resultContainer.gameObject.SetActive(true);
			hitCounter.gameObject.SetActive(true);
		}
	}
}

namespace Pellabex.Quaneno
{
	using Pellabex.Effects;
	using System.Linq;
	using UnityEngine;

    /// <summary>
    /// Camera for special moves. It darkens the scene and holds a default shot; when the expected
    /// impact lands, it adds radial blur, zoom and handicam shake for DURATION seconds and then
    /// cancels itself.
    /// </summary>
    public class SpecialCamera : FightCameraBase
    {
		public enum Target
		{
			User,
			Opponent
		}

		[SerializeField]
		private AnimationCurve blurAnimationCurve;

		[SerializeField]
		private Vector2 initialRadialBlurAmount = new Vector2(0.01f, 0.01f);

		[Range(0.0f, 1.0f)]
		[SerializeField]
		private float darkenAmount;

		[SerializeField]
		private Target target;

		[SerializeField]
		private HandicamModifier.HandicamSettings shakeSettings;

		private RadialBlur radialBlur;
		private DarkenEffect darkenEffect;

		private bool doTimer;
		private float timer;

		private string sourceTacticId;

		private const float DURATION = 1.0f;

		public override void Initialize(object cameraData)
		{
			// Initialize base.
			base.Initialize(cameraData);

			// Get child shots.
			CameraShotBase[] shotsArray = GetComponentsInChildren<CameraShotBase>(true);

			// Set shots to inactive.
			foreach (CameraShotBase shot in shotsArray)
			{
				shots.Add(shot);
				shot.Initialise(this.cameraData);
				shot.Deactivate();
			}

			// At least one CameraShotBase child is required, or shots[0] throws.
			currentShot = shots[0];
		}

		public override void UpdateAll()
		{
			// Update radial blur.
			if (radialBlur != null)
			{
				// The curve is sampled in seconds, from 0 to DURATION; before any impact the timer
				// is 0.
				radialBlur.blurAmount = blurAnimationCurve.Evaluate(timer) * initialRadialBlurAmount;
			}

			// Update this and others.
			base.UpdateAll();

			// Timer.
			if (!doTimer)
			{
				return;
			}

			// Unscaled time keeps the effect running for its full length even while game time is
			// slowed or paused.
			timer += Time.unscaledDeltaTime;

			// Clear camera after a while.
			if (timer > DURATION)
			{
				CancelCamera();
			}
		}

		public override void Deactivate()
		{
			// Both effects are cleared and dropped so a later Activate or impact starts from a
			// clean state.
			if (darkenEffect != null)
            {
                darkenEffect.Clear();
                darkenEffect = null;
            }

			if (radialBlur != null)
			{
				radialBlur.blurAmount = Vector2.zero;
				radialBlur = null;
			}

			sourceTacticId = null;

			base.Deactivate();
		}

		public override void Activate(object data)
		{
			// Data must be a SpecialCameraData, or the cast throws.
			SpecialCameraData specialCameraData = (SpecialCameraData)data;
			if(specialCameraData.IsUserSource)
			{
				// Camera is opposite to the float on the fight controller.
				target = Target.Opponent;
			}
			else
			{
				target = Target.User;
			}

			sourceTacticId = specialCameraData.TacticId;

			doTimer = false;
            gameObject.SetActive(true);

			// Darken.
			darkenEffect = cameraData.GetPostEffect<DarkenEffect>();
			cameraData.ActivatePostEffect<DarkenEffect>();

			darkenEffect.DarkenTo(darkenAmount);
			gameObject.SetActive(true);

			// Get current camera settings, and disable shared camera.
			cameraData.EnableSharedCamera(false);

			// Change shot.
			ChangeShot(shots.First(s => s.shotSettings.id == "DefaultShot"));
		}

		public override void OnImpactHit(Vector3 position, bool isUser, string tacticId)
		{
			// Expect user only.
			if(isUser && target == Target.User)
			{
				// This means we are doing a gut punch, and we have hit the user's head. No good, so reset.
				CancelCamera();
				return;
			}

			// If we expect opponent, but not a hit.
			if(!isUser && (target == Target.Opponent))
			{
				// We've hit the user, when we expected the opponent.
				CancelCamera();
				return;
			}

			// Correct tactic.
			if (tacticId != sourceTacticId)
			{
				return;
			}

			// Where the hit took place.
			Vector3 worldPosition = target == Target.User ? cameraData.userFighterView.Head.position : cameraData.opponentFighterView.Head.position;

			// Do radial blur post effect.
			Vector3 screenPos = cameraData.fightCamera.WorldToViewportPoint(worldPosition);
			radialBlur = cameraData.GetPostEffect<RadialBlur>();
			radialBlur.centerScreenPoint.x = screenPos.x;
			radialBlur.centerScreenPoint.y = screenPos.y;
			cameraData.ActivatePostEffect<RadialBlur>();
			radialBlur.blurAmount = initialRadialBlurAmount;

			// Start timer.
			timer = 0.0f;
			doTimer = true;

			// Change shot.
			ChangeShot(shots.First(s => s.shotSettings.id == "ZoomShot"));

			DispatchStartModifier(typeof(HandicamModifier), shakeSettings);
		}
	}
}

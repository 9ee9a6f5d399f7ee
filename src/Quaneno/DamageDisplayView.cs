namespace Pellabex.Quaneno
{
	using UnityEngine;
	using UnityEngine.UI;

	/// <summary>
	/// Displayer for damage when hitting
	/// </summary>
	public class DamageDisplayView : MonoBehaviour, IVfxPooledObject
	{
		#region Cache
		/// <summary>
		/// Left side limit
		/// </summary>
		private const float LEFT_LIMIT = -600f; // -600
		/// <summary>
		/// Right side limit
		/// </summary>
		private const float RIGHT_LIMIT = 600f; // 600
		/// <summary>
		/// Top side limit
		/// </summary>
		private const float TOP_LIMIT = 125f; // 125
		/// <summary>
		/// Bottom side limit
		/// </summary>
		private const float BOTTOM_LIMIT = -230f; // -230

		/// <summary>
		/// Displayed text
		/// </summary>
		[SerializeField]
		private Text text;

		/// <summary>
		/// Cached RectTransform
		/// </summary>
		private RectTransform rectTransform;

		/// <summary>
		/// Cached canvas RectTransform
		/// </summary>
		private RectTransform parentRectTransform;
		#endregion // Cache

		#region Unity functions
		/// <summary>
		/// Awake override
		/// </summary>
		void Awake()
		{
			rectTransform = GetComponent<RectTransform>();
		}
		#endregion // Unity functions

		#region Public functions
		/// <summary>
		/// Initialize this damage view
		/// </summary>
		/// <param name="targetTransform">Transform target supposed to show this UI at</param>
		/// <param name="uiCamera">UI Camera for Overlapic canvases</param>
		/// <param name="damage">Damage to show</param>
		public void Initialize( Transform targetTransform, Camera uiCamera, int damage, bool blocked )
		{
			text.text = damage.ToString();

			parentRectTransform = transform.parent.GetComponent<RectTransform>();

			Vector2 wordPosition = RectTransformUtility.WorldToScreenPoint( Camera.main, targetTransform.position );

			Vector2 localPosition;
			RectTransformUtility.ScreenPointToLocalPointInRectangle( parentRectTransform, wordPosition, uiCamera, out localPosition );

			// Clamped before the drift, which can still carry it up to 150 units past these
			// limits.
			if( localPosition.x < LEFT_LIMIT )
			{
				localPosition.x = LEFT_LIMIT;
			}
			else if( localPosition.x > RIGHT_LIMIT )
			{
				localPosition.x = RIGHT_LIMIT;
			}

			if( localPosition.y < BOTTOM_LIMIT )
			{
				localPosition.y = BOTTOM_LIMIT;
			}
			else if( localPosition.y > TOP_LIMIT )
			{
				localPosition.y = TOP_LIMIT;
			}

			if ( blocked )
			{
				text.color = Color.yellow;
			}
			else
			{
				text.color = Color.red;
			}

			rectTransform.anchoredPosition = localPosition;
			rectTransform.localScale = new Vector3( 0.5f, 0.5f, 1f );

			// For example, 250 damage gives a scale of 1.25 and 0 damage gives 1.
			float scale = 1f + damage / 1000f;
			// Time-scale independent, so it still plays when Time.timeScale is changed.
			Go.to( rectTransform, 0.25f, 
				new GoTweenConfig()
				.vector3Prop( "localScale", new Vector3( scale, scale, 1f ) )
				.setUpdateType( GoUpdateType.TimeScaleIndependentUpdate )
				.setEaseType( GoEaseType.ElasticOut ) );

			float randomRotation = Random.value * Mathf.PI * 2f;
			float randomDistance = 100f + Random.value * 50f;

			// Sin drives x and cos drives y, so an angle of zero drifts straight up.
			Vector2 randomTarget = rectTransform.anchoredPosition + new Vector2( Mathf.Sin( randomRotation ) * randomDistance, Mathf.Cos( randomRotation ) * randomDistance );
			Go.to( rectTransform, 0.25f, 
				new GoTweenConfig()
				.vector2Prop( "anchoredPosition", randomTarget )
				.setUpdateType( GoUpdateType.TimeScaleIndependentUpdate )
				.setEaseType( GoEaseType.QuadOut ) );

			Color alpha = text.color;
			alpha.a = 0f;

			// Starts after the 0.25 s scale and drift tweens end, so the view is gone 0.375 s
			// after Initialize.
			var tween = Go.to( text, 0.125f, new GoTweenConfig()
				.colorProp( "color", alpha )
				.setUpdateType( GoUpdateType.TimeScaleIndependentUpdate )
				.setEaseType( GoEaseType.QuadOut )
				.setDelay( 0.25f ) );
				
			tween.setOnCompleteHandler( OnAlphaTweenComplete );
		}
		#endregion // Public functions

		void OnAlphaTweenComplete( AbstractGoTween tween )
		{
			// A destroyed Unity object compares equal to null, so a view destroyed before its fade
			// ends is not released to the pool.
			if( !gameObject.Equals( null ) )
			{
				FightEffectPoolManager.Release( gameObject );
			}
		}

		public void ResetForFightEffectPool()
		{
			// Stops tweens from an earlier use so they cannot keep scaling, moving or fading this
			// view once it is reused.
			Go.killAllTweensWithTarget( rectTransform );
			Go.killAllTweensWithTarget( text );
		}

	} // DamageDisplayView class
} // Pellabex namespace

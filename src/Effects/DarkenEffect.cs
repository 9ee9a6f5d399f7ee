/*
 * Camera post effect that sets a global darkening value for shaders. Each Update turns the
 * DARKEN_ON keyword on or off to match whether amount is above zero, eases amount toward
 * targetAmount while animate is set, and sends 1 - amount as _DarkenAmount. DarkenTo fades in from
 * 0, and Clear fades back to 0. The component turns itself off once the animated amount falls
 * below 0.01, and OnDisable then clears the keyword.
 */
using UnityEngine;
using System;
using Pellabex.Utils;

namespace Pellabex.Effects {
	[ExecuteInEditMode]
	[RequireComponent(typeof(UnityEngine.Camera))]
	public class DarkenEffect : MonoBehaviour, IPostEffect {

		[Range(0f, 1f)]
		public float amount;

		private float targetAmount;

		private bool animate;

		public void Clear() {

			targetAmount = 0f;
			animate = true;
		}
		
		public void Disable() {
            enabled = false;
            animate = false;
		}

	    public void Enable()
	    {
	        enabled = true;
            Setup();
	    }

		private void Setup()
		{
		    Shader.EnableKeyword(ShaderKeywords.DARKEN_ON);
		}

		private void Update ()
		{
		    if (amount > 0f && !Shader.IsKeywordEnabled(ShaderKeywords.DARKEN_ON))
		    {
		        Shader.EnableKeyword(ShaderKeywords.DARKEN_ON);
		    }
		    else if (amount <= 0f && Shader.IsKeywordEnabled(ShaderKeywords.DARKEN_ON))
		    {
		        Shader.DisableKeyword(ShaderKeywords.DARKEN_ON);
		    }

            if (animate)
            {
				// Each frame closes 20% of the remaining gap, so a fade from 0 toward 0.5 goes
				// 0.1, 0.18, 0.244 and so on; a target below 0.05 stays under 0.01 on the first
				// step and turns the component off.
				amount = Mathf.Lerp (amount, targetAmount, 0.2f);
                if (amount < 0.01f)
                {
                    enabled = false;
                }
            }

			Shader.SetGlobalFloat (ShaderPropertyIDs._DarkenAmount, 1f-amount);
		}
		
		private void OnDisable()
		{
		    Shader.DisableKeyword(ShaderKeywords.DARKEN_ON);
		}

	    void OnEnable()
		{
			Setup ();
		}

		public void DarkenTo(float target)
		{
            animate = true;
            amount = 0;
			targetAmount = target;
            animate = true;
        }
	}
}

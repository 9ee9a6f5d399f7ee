/*
 * Shows the player's fighter model on the menu inside fighterContainer and drives its menu
 * animator. The parameterless UpdateFighter, also run from Start, destroys the current model and
 * builds one for the user's current class. UpdateFighter(int) instead hides the current model in a
 * cache keyed by class and reuses a cached model when one exists. Both set the animator and
 * reapply dyes and equipment, so every animation method relies on one of them having run first.
 * Rotation is not applied here but raised through SetPlinthRotation for a listener to carry out.
 */
using System.Collections.Generic;
using UnityEngine;
using Pellabex.Quaneno;
using Pellabex.Utils;
using Zenject;

namespace Pellabex.Quaneno
{
	public class MenuFighterView : MonoBehaviour
	{
        public Transform fighterContainer;

		public delegate void ChangeCycleStateHandler(bool isCycle);
		public event ChangeCycleStateHandler ChangeCycle;
		
		public delegate void SetPlinthRotationHandler(float plinthRotation, float fighterRotation, bool spinActive);
		public event SetPlinthRotationHandler SetPlinthRotation;
		
		[SerializeField]
		private GameObject levelUpBeam;

		private Animator		animator;

		private FighterView		fighterView;
		
		/// <summary>
		/// Inactive models keyed by FighterClass; reuse relies on that value matching the class id
		/// used for lookup.
		/// </summary>
		private Dictionary<string, FighterView> fighterViewCache = new Dictionary<string, FighterView>();

		private bool idle = false;
		private string currentClassId;
        
		private void Start () 
		{
			UpdateFighter();
		}
		
		public void UpdateFighter()
		{
			//remove the previous fighter
			if (fighterView != null)
			{
				// Dropping the cache entry before destroying keeps a later UpdateFighter(int) from
				// reactivating a destroyed model.
				fighterViewCache.Remove(fighterView.FighterClass);
				Destroy(fighterView.gameObject);
			}
			
			// Create a fighter model
			var user = Global.User.Fighter;
			currentClassId = Global.User.Fighter.ClassId;
			fighterView = StaticModelUtils.InstantiateFighterPrefabByClassId(currentClassId);
			
			fighterView.transform.SetParent(fighterContainer, false);
			
			animator = fighterView.GetComponentInChildren<Animator>();
			animator.runtimeAnimatorController = fighterView.menuController;
			// AlwaysAnimate keeps the menu animation running even when the renderer is culled.
			animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;

			//create the equipment
			fighterView.ResetForMenu(currentClassId, user.DyeA, user.DyeB, user.GetSelectedEquipmentItemsForCurrentClass());	
			
		}
		
		public void UpdateFighter(int classIndex)
		{
			if (fighterView != null)
			{
				fighterView.gameObject.SetActive(false);
				fighterViewCache[fighterView.FighterClass] = fighterView;
			}
			
			// Create a fighter model
			var user = Global.User.Fighter;
			// classIndex indexes ClassIds, and the dyes and equipment are fetched for that index
			// rather than for the current class.
			currentClassId = user.ClassIds[classIndex];
			FighterDye dyeA, dyeB;
			user.GetDyesForClass(classIndex, out dyeA, out dyeB);
			var equipmentItemsForClassIndex = user.GetSelectedEquipmentItemsForClass(classIndex, currentClassId, dyeA);

			if (fighterViewCache.ContainsKey(currentClassId))
			{
				fighterView = fighterViewCache[currentClassId];
				fighterView.gameObject.SetActive(true);
			}
			else 
			{
				fighterView = StaticModelUtils.InstantiateFighterPrefabByClassId(currentClassId);
			}
							
			fighterView.transform.SetParent(fighterContainer, false);
			
			animator = fighterView.GetComponentInChildren<Animator>();
			animator.runtimeAnimatorController = fighterView.menuController;
			animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;

			//create the equipment
			fighterView.ResetForMenu(currentClassId, dyeA, dyeB, equipmentItemsForClassIndex);
		}

		public void UpdateDyes(FighterDye dyeA, FighterDye dyeB)
		{
			fighterView.UpdateDyes(dyeA,dyeB);
		}

		/// <summary>
		/// Cycle is cleared before the Idle trigger fires, and listeners are told the cycle has
		/// stopped.
		/// </summary>
		public void Idle()
		{
			animator.SetBool("Cycle", false);
			animator.SetTrigger("Idle");

			if(ChangeCycle!=null)
				ChangeCycle(false);
		}

		public void Cycle()
		{
			animator.SetBool("Cycle", true);

			if(ChangeCycle!=null)
				ChangeCycle(true);
		}

		public void SelectEquipment(FighterEquipmentInstance fighterEquipmentInstance)
		{
			fighterView.AddEquipmentItem(fighterEquipmentInstance);
		}

		public void RemoveEquipment(int equipmentType)
		{
			fighterView.RemoveExistingItemTypeAndRefresh(equipmentType);
		}

		public void AnimTrigger(string triggerName)
		{
			animator.SetTrigger(triggerName);
		}

		public void ResetTrigger(string triggerName)
		{
			animator.ResetTrigger(triggerName);
		}

		public void EnableSilhouette()
		{
			// Shader.EnableKeyword is global, so the silhouette keyword affects every shader that
			// uses it, not just this fighter.
			Shader.EnableKeyword(ShaderKeywords.SILHOUETTE);
		}

		public void DisableSilhouette()
		{
			Shader.DisableKeyword(ShaderKeywords.SILHOUETTE);
		}

		public void RotateFighter(float plinthRotation, float fighterRotation, bool spinActive)
		{
			if(SetPlinthRotation!=null)
				SetPlinthRotation(plinthRotation, fighterRotation, spinActive);
		}

		/// <summary>
		/// Fixed angles with spin off; shared by the victory and level-up sequences.
		/// </summary>
		public void RotateFighterParallel()
		{
			RotateFighter(-91f, -155f, false);
		}

		public void TriggerVictoryAnimation()
		{
			RotateFighterParallel();
			animator.SetBool("Cycle", false);
			animator.SetTrigger("Victory");
		}

		public void PostFighterUnlocked()
		{
			RotateFighter(0f, 0f, true);
			animator.SetTrigger("Idle");
			animator.SetBool("Cycle", true);

		}

		/// <summary>
		/// The beam stays active until PostLevelUp, which also restores zero rotation with spin on.
		/// </summary>
		public void TriggerLevelUpAnimation()
		{
			RotateFighterParallel();
			animator.SetBool("Cycle", false);
			animator.SetTrigger("LevelUp");
			levelUpBeam.SetActive(true);
		}

		public void PostLevelUp()
		{
			RotateFighter(0f, 0f, true);
			levelUpBeam.SetActive(false);
		}
	}
}

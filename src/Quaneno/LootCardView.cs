/*
 * Wraps the card's Animator so that Appear fires the "Appear" trigger, and
 * Animation_DisappearStart raises Disappear for subscribers.
 */
using System;
using Pellabex.Assets;
using Pellabex.Extensions;
using Pellabex.Quaneno;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
	[RequireComponent(typeof(Animator))]
	public class LootCardView : MonoBehaviour
	{
        public event Action Disappear;

        private Animator animator;

        void Awake()
        {
            animator = GetComponent<Animator>();
        }

        public void Appear()
        {
            animator.SetTrigger("Appear");
        }

        /// <summary>
        /// Nothing in this class calls this method.
        /// </summary>
        public void Animation_DisappearStart()
        {
            if (Disappear != null)
            {
                Disappear();
            }
        }
	}
}

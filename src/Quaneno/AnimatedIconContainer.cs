/*
 * Collects UI icons under this container and builds a staggered tween that flies each one to its
 * own target rect while shrinking it, then runs its callback, places a pooled impact effect at the
 * target and destroys the icon. Items are queued with AddItem or CreateIconFromSprite, and Animate
 * then builds one flow from the whole queue. Clear drops the queue and the container's children.
 * Animate depends on the two cameras found by tag in Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using Pellabex.Utils;
using System.Collections.Generic;
using System;
using Pellabex.Extensions;


namespace Pellabex.Quaneno
{
    [RequireComponent(typeof(RectTransform))]
    public class AnimatedIconContainer : MonoBehaviour
    {
        /// <summary>
        /// Pairs a queued icon with the rect it flies to and an optional callback to run when its
        /// tween finishes.
        /// </summary>
        class Item
        {
            public GameObject Source { get; private set; }
            public RectTransform Target { get; private set; }
            public Action OnComplete { get; private set; }

            public Item(GameObject source, RectTransform target, Action onComplete)
            {
                Source = source;
                Target = target;
                OnComplete = onComplete;
            }
        }

        /// <summary>
        /// RequireComponent guarantees a RectTransform, so this cast does not yield null.
        /// </summary>
        RectTransform rectTransform { get { return transform as RectTransform; } }

        /// <summary>
        /// Animate maps each target's position through uiCamera and places the impact effect
        /// through uiEffectsCamera.
        /// </summary>
        Camera uiCamera;
        Camera uiEffectsCamera;

        readonly List<Item> items = new List<Item>();

        const float ITEM_TWEEN_DURATION = 0.7f;                         // icon tween duration
        const float ITEM_TWEEN_OFFSET = 0.25f;                          // delay between icon tweens
        const float ITEM_TARGET_SCALE = 0.5f;                           // icon end up width/height
        const float POSITION_OFFSET = 10f;                              // item start offset

        /// <summary>
        /// If no object carries either tag, the lookup returns null and Awake throws, leaving the
        /// cameras unset.
        /// </summary>
        void Awake()
        {
            uiCamera = GameObject.FindGameObjectWithTag("UICamera").GetComponent<Camera>();
            uiEffectsCamera = GameObject.FindGameObjectWithTag("UIEffectsCamera").GetComponent<Camera>();
        }

        public void Clear()
        {
            items.Clear();
            // RemoveAllChildren is called on the container as well, so the queued icons go
            // together with the list.
            rectTransform.RemoveAllChildren();
        }


        /// <summary>
        /// Wraps the sprite in a new Image object at its native size and queues it like any other
        /// source.
        /// </summary>
        public void CreateIconFromSprite(Sprite sprite, RectTransform target, Action onComplete = null)
        {
            GameObject sourceGO = new GameObject();
            var image = sourceGO.AddComponent<Image>();
            image.sprite = sprite;
            image.SetNativeSize();
            AddItem(sourceGO, target, onComplete);
        }

        public void AddItem(GameObject source, RectTransform target, Action onComplete)
        {
            // The icon is reparented without keeping its world position, so it takes on the
            // container's space.
            source.transform.SetParent(transform, false);

            // Set position within container so that they are not all in one position
            (source.transform as RectTransform).anchoredPosition = new Vector2(items.Count * POSITION_OFFSET, items.Count * POSITION_OFFSET);
            items.Add(new Item(source, target, onComplete));
        }

        /// <summary>
        /// Builds one sub-flow per queued item and nests them in a parent flow, which is returned
        /// without being started here. The items stay in the list after this call.
        /// </summary>
        public GoTweenFlow Animate()
        {
            GoTweenFlow allItemsSequence = new GoTweenFlow();
            for (int i = 0; i < items.Count; i++) {
                var item = items[i];

                // screen space center of the target
                Vector2 sourceScreenPos = item.Target.GetScreenSpaceRect(uiCamera).center;

                // to local position - target position
                Vector2 localPos;
                RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, sourceScreenPos, uiCamera, out localPos);
                // The same screen point, mapped through the effects camera, gives the place where
                // the impact effect appears.
                Vector3 impactEffectPosition = uiEffectsCamera.ScreenToWorldPoint(sourceScreenPos);
                impactEffectPosition.z = 1f; // Z of UIEffectsCamera
                var source = item.Source.transform as RectTransform;
                
                var individualSequence = new GoTweenFlow();
                // The item is declared inside the loop, so each completion handler captures its
                // own item rather than the last one.
                individualSequence.setOnCompleteHandler((t) => 
                {
                    if (item.OnComplete != null)
                        item.OnComplete();

                    // Runs after the callback. It takes a pooled effect by key, moves it onto the
                    // target and destroys the icon object.
                    var impactEffectGO = FightEffectPoolManager.Get("result_vfx");
                    impactEffectGO.transform.position = impactEffectPosition;
                    Destroy(item.Source);
                    
                });
                var positionTween = source.anchoredPositionTo(
                    ITEM_TWEEN_DURATION, 
                    localPos
                );
                positionTween.easeType = GoEaseType.CircIn;
                // Position and scale both start at time 0 of the sub-flow, so the icon shrinks to
                // half size while it travels.
                individualSequence.insert(0, positionTween);
                
                var scaleTween = source.scaleTo(
                    ITEM_TWEEN_DURATION,
                    new Vector3(ITEM_TARGET_SCALE, ITEM_TARGET_SCALE, 1f)
                );
                individualSequence.insert(0, scaleTween);
                // Each sub-flow starts 0.25 after the previous one. With 3 items they start at 0,
                // 0.25 and 0.5, and the whole flow lasts 0.5 + 0.7 = 1.2.
                allItemsSequence.insert(i * ITEM_TWEEN_OFFSET, individualSequence);
            }

            

            return allItemsSequence;
        }

        /// <summary>
        /// Show and Hide only toggle whether this object is active and leave the queue untouched.
        /// </summary>
        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}

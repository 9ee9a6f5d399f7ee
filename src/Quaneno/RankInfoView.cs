/*
 * Shows a horizontally scrolling list of rank entries, each made from a prefab and filled with a
 * rank and its tactic cards. A close button raises the Close event, but only after Initialise has
 * wired it. Once items exist, JumpToRank scrolls toward a rank, treating every item as the first
 * one's width. The nested Factory builds the view and makes it the active view of the container
 * injected as "UpperLayer".
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Pellabex.UI;
using Zenject;

namespace Pellabex.Quaneno
{
    public class RankInfoView : ViewBase
    {
        [SerializeField] RankInfoViewItem rankInfoViewItemPrefab = null;
        [SerializeField] RectTransform rankItemContainer = null;
        [SerializeField] Button closeButton = null;
        [SerializeField] ScrollRect rankItemScrollRect = null;

        float paddingWidth = 0;

        public event CloseButtonClickEventHandler<RankInfoView> Close;

        public override ViewType ViewType
        {
            get
            {
                return Pellabex.UI.ViewType.RankInfo;
            }
        }

        public override void Initialise()
        {
            base.Initialise();
            closeButton.onClick.AddListener(OnClose);
        }

        void OnClose()
        {
            if (Close != null)
            {
                Close(this);
            }
        }

        public void AddRankItem(SMRank smRank, IEnumerable<TacticCard> smTactics)
        {
            var item = CreateItem();
            item.Populate(smRank, smTactics);
        }

        RankInfoViewItem CreateItem()
        {
            var item = Object.Instantiate(rankInfoViewItemPrefab);
            // Passing false keeps the prefab's local layout values rather than its world position,
            // so the container's layout places it.
            item.transform.SetParent(rankItemContainer, false);
            return item;
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void JumpToRank(int fighterRank)
        {
            // Width comes from the first child, so at least one item with a LayoutElement must
            // already be added.
            var itemWidth = rankItemContainer.GetChild(0).GetComponent<LayoutElement>().preferredWidth;
            // Rank 11 sits at the left: with 12 items 100 wide, rank 1 gives 1000 over 1100, about
            // 0.91.
            var rankOffset = itemWidth * (11 - fighterRank);
            var maxWidth = (rankItemContainer.childCount - 1) * itemWidth;
            rankItemScrollRect.horizontalNormalizedPosition = Mathf.Clamp01(rankOffset / maxWidth);
        }

        public new class Factory : GameObjectFactory<RankInfoView>, IViewFactory
        {
            [Inject(Id = "UpperLayer")]
            IViewContainer parent = null;

            public override RankInfoView Create()
            {
                var view = base.Create();
                // The new view becomes the upper-layer container's active view before it is
                // returned.
                parent.SetActiveView(view);
                return view;
            }

            public IView Build()
            {
                return Create();
            }
        }
    }
}

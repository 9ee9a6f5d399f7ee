/*
 * Pairs a UserInfoPanel with a RoundResultsPanel for one player and passes data on to them. The
 * two animation methods turn their panel on and raise UserInfoAnimationComplete or
 * RoundResultAnimationComplete when the animation ends, so a caller can chain the next step. Hide
 * clears the round icons and turns off this panel and both children. Show and ShowName turn the
 * panel back on, with or without the portrait.
 */
using System.Collections.Generic;
using Pellabex.Extensions;
using UnityEngine;

namespace Pellabex.Quaneno
{
    public class UserResultsPanel : MonoBehaviour
    {
        public delegate void AnimationCompleteEventHandler();

        [SerializeField]
        private UserInfoPanel userInfoPanel;

        [SerializeField]
        private RoundResultsPanel roundResultsPanel;

        public event AnimationCompleteEventHandler UserInfoAnimationComplete;

        public event AnimationCompleteEventHandler RoundResultAnimationComplete;

        public void SetUserInfo(UserFighter fighter)
        {
            userInfoPanel.SetClass(fighter.ClassId);
            userInfoPanel.SetUserName(fighter.Name);
            // Finds the rank record whose Rank property equals the fighter's rank and passes its
            // id with zero rank points.
            userInfoPanel.SetRankInfo((StaticModelManager.GetStaticModelObjectByProperty("Pellabex.Quaneno.SMRank", "Rank", fighter.Rank) as SMRank).Id, 0);
        }

        public void SetName(string name)
        {
            userInfoPanel.SetUserName(name);
        }

        public void SetRoundResults(ResultIconViewType[] roundResults)
        {
            roundResultsPanel.SetRoundIcons(roundResults);
        }

        public void ClearRoundResults()
        {
            roundResultsPanel.ClearRoundIcons();
        }

        public void AnimateUserInfoPanel(float from)
        {
            userInfoPanel.gameObject.SetActive(true);

            // On completion the event is raised first and the tween is then destroyed, so handlers
            // run before the tween goes away.
            GoTweenConfig pullInTweenConfig = new GoTweenConfig()
                .setEaseType(GoEaseType.QuintOut)
                .onComplete((t) =>
            {
                if (UserInfoAnimationComplete != null)
                {
                    UserInfoAnimationComplete.Invoke();
                }

                t.destroy();
            });

            (transform as RectTransform).anchoredPositionFrom(1, new Vector2(from, 0), pullInTweenConfig, true);
        }

        public void AnimateRoundResultPanel()
        {
            roundResultsPanel.gameObject.SetActive(true);

            roundResultsPanel.AnimateIcons(() =>
            {
                if (RoundResultAnimationComplete != null)
                {
                    RoundResultAnimationComplete.Invoke();
                }
            });
        }

        public void Hide()
        {
            // The icons are cleared before the panels are turned off, so the next SetRoundResults
            // starts from an empty panel.
            ClearRoundResults();
            gameObject.SetActive(false);
            roundResultsPanel.gameObject.SetActive(false);
            userInfoPanel.gameObject.SetActive(false);
        }

        public void Show()
        {
            userInfoPanel.ShowPortrait();
            gameObject.SetActive(true);
        }

        public void ShowName()
        {
            // Show turns the portrait on first, and it is hidden again right after, which leaves
            // only the name and rank visible.
            Show();
            userInfoPanel.HidePortrait();
        }

        public void FadeName()
        {
            userInfoPanel.FadeName();
        }

        public void FadeRoundResults()
        {
            roundResultsPanel.Fade();
        }

        public List<GameObject> GetIcons()
        {
            return roundResultsPanel.GetIcons();
        }

        public void HideEmptyResults()
        {
            roundResultsPanel.HideEmptyIcons();
        }
    }
}

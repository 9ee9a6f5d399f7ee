/*
 * Keeps the user bar (currency, fighter level and XP, name, rank) in step with the User model and
 * routes its buttons to other views. View events are hooked once in Initialise. Signal handlers
 * and the named DLS actions are added on Activate and removed on Deactivate. Currency and XP
 * signals animate the bar from the old value to the new one and write the new values into the
 * model. Refresh signals redraw every field from the model.
 */
using Pellabex.UI;
using Pellabex.Quaneno;
using Pellabex.DLS;
using Pellabex.Signals;
using Pellabex.Utils;
using Zenject;
using UnityEngine;

namespace Pellabex.Quaneno.Controller
{
	public class UserBarController : ControllerBase<UserBarView>
	{
		[Inject]
		ChangeViewCommand changeViewCommand;
		[Inject]
		MainViewChangedSignal.Trigger mainViewChangedTrigger;
		[Inject]
		ViewLauncher viewLauncher;
		[Inject]
		User user;
		[Inject]
		RefreshViewSignal refreshViewSignal;
		[Inject]
		UpdateSoftCurrencyDisplaySignal updateSoftCurrencyDisplaySignal;
		[Inject]
		UpdateHardCurrencyDisplaySignal updateHardCurrencyDisplaySignal;
		[Inject]
		UpdateXPDisplaySignal updateXpDisplaySignal;
		[Inject]
		RefreshCurrencySignal refreshCurrencySignal;
		[Inject]
		ChangeUserBarInfoSignal changeUserBarInfoSignal;
		[Inject]
		PopupFactory popupFactory;

		public UserBarController ()
		{
		}

		public override void Initialise()
		{
			// The view is initialised before its events are hooked; these handlers are never
			// removed in Deactivate.
			view.Initialise();
			view.LeaderboardSelected += OnLeaderboardSelected;
			view.UserInfoSelected += OnUserInfoSelected;
			view.AddSoftCurrencySelected += OnAddSoftCurrencySelected;
			view.AddHardCurrencySelected += OnAddHardCurrencySelected;
			view.SettingsSelected += OnSettingsSelected;
			view.FighterLevelUp += OnFighterLevelUp;
		}

		public override void Activate( object passthroughData, bool force )
		{
			// Draws every field from the current model state before subscribing, so the bar is
			// correct even if no signal arrives.
			UpdateUserInfo();
			refreshViewSignal.Event += OnRefreshView;
			updateSoftCurrencyDisplaySignal.Event += OnUpdateSoftCurrencyDisplay;
			updateHardCurrencyDisplaySignal.Event += OnUpdateHardCurrencyDisplay;
			updateXpDisplaySignal.Event += OnUpdateXpDisplay;
			changeUserBarInfoSignal.Event += OnChangeUserBarInfo;
			refreshCurrencySignal.Event += OnRefreshCurrency;

			// Actions are registered by string name; Deactivate unregisters the same three names,
			// so a rename must change both places.
			DLSManager.RegisterAction( "UserBar.UpdateUsername", view.UpdateUsername );
			DLSManager.RegisterAction<string>( "UserBar.SetUsername", view.SetUsername );
			DLSManager.RegisterAction( "UserBar.LaunchRankPanel", LaunchRankPanel );

			if ( !Global.TutorialComplete )
				view.HideRank();
			else
				view.ShowRank();
		}

		void OnChangeUserBarInfo( bool fade, UserInfoHideFlags userInfoHideFlags )
		{
			// true plays the view's dip fade for the flagged parts; false calls FadeOut with 0.0f.
			if ( fade )
				view.DipFade( userInfoHideFlags );
			else
				view.FadeOut( 0.0f, userInfoHideFlags );
		}

		void OnUpdateHardCurrencyDisplay( int newHard, int oldHard, Vector3 sourcePosition )
		{
			// Animates from old to new, then stores the new amount in the model so later full
			// refreshes agree.
			view.ShowCurrencyAnim( oldHard, newHard, "gems", sourcePosition );
			user.SetHardCurrency( newHard );
		}

		/// <summary>
		/// A soft-currency update also carries the hard amount, which is written to the model and
		/// the view directly, without an animation.
		/// </summary>
		void OnUpdateSoftCurrencyDisplay( int newSoft, int oldSoft, int newHard, Vector3 sourcePosition )
		{
			view.ShowCurrencyAnim( oldSoft, newSoft, "gold", sourcePosition );
			user.SetSoftCurrency( newSoft );
			user.SetHardCurrency( newHard );
			view.SetHardCurrency( newHard );
		}

		void OnUpdateXpDisplay( int newXp, int oldXp, Vector3 sourcePosition )
		{
			view.ShowCurrencyAnim( oldXp, newXp, "xp", sourcePosition );
			user.Fighter.SetXp( newXp );
			// Soft currency is redrawn here from Global.User, not from the injected user.
			view.SetSoftCurrency( Global.User.SoftCurrency );
		}

		void OnFighterLevelUp( int previousXp, int newXp, int prevLevel, int nextLevel )
		{
			// The current view is passed along with the XP and level values, and the model and bar
			// are set to the new level only after the level-up view is launched.
			UserLevelUpView.Data passthroughData = new UserLevelUpView.Data( previousXp, newXp, prevLevel, nextLevel, viewLauncher.CurrentView );
			viewLauncher.ChangeView( ViewType.UserLevelUpView, passthroughData, true );
			user.Fighter.SetLevel( nextLevel );
			view.SetFighterLevel( nextLevel );
			view.SetFighterXP( newXp, user.Fighter.MaxLevelXp() );
		}

		void OnRefreshCurrency( string currencyType )
		{
			// Only "gold" and "gems" are recognised; any other string changes nothing.
			if ( currencyType == "gold" )
				view.SetSoftCurrency( user.SoftCurrency );
			else if ( currencyType == "gems" )
				view.SetHardCurrency( user.HardCurrency );
		}

		void OnAddSoftCurrencySelected( object source )
		{
			// Before the tutorial is complete, a DLS event is dispatched so tutorial scripts can
			// react to the tap.
			if(!Global.TutorialComplete)
				DLSManager.DispatchEvent( "ON_ADD_CURRENCY_SELECT" );

			OnChangeUserBarInfo( true, UserInfoHideFlags.FighterLevel );

			// The array carries the shop sub-panel name and ViewType.MainMenu.
			changeViewCommand.Execute( ViewType.ShopPanel, new object[] 
			{ 
				"GoldPanel", ViewType.MainMenu 
			}, true );
        }

		void OnAddHardCurrencySelected( object source )
		{
			// Same flow as the gold button, except that the shop opens on "GemsPanel".
			if(!Global.TutorialComplete)
				DLSManager.DispatchEvent( "ON_ADD_CURRENCY_SELECT" );

			OnChangeUserBarInfo( true, UserInfoHideFlags.FighterLevel );

			changeViewCommand.Execute( ViewType.ShopPanel, new object[] 
			{
				"GemsPanel", ViewType.MainMenu 
			}, true );
        }

		void OnSettingsSelected( object source )
		{
			changeViewCommand.Execute( ViewType.Settings, true );
		}

		public override void Deactivate( bool force )
		{
			refreshViewSignal.Event -= OnRefreshView;
			updateSoftCurrencyDisplaySignal.Event -= OnUpdateSoftCurrencyDisplay;
			updateHardCurrencyDisplaySignal.Event -= OnUpdateHardCurrencyDisplay;
			updateXpDisplaySignal.Event -= OnUpdateXpDisplay;
			changeUserBarInfoSignal.Event -= OnChangeUserBarInfo;
			refreshCurrencySignal.Event -= OnRefreshCurrency;
			DLSManager.Unregister( "UserBar.SetUsername" );
			DLSManager.Unregister( "UserBar.UpdateUsername" );
			DLSManager.Unregister( "UserBar.LaunchRankPanel" );
		}

		/// <summary>
		/// The XP bar uses XP within the current level against the XP needed to level up, rather
		/// than the fighter's total XP.
		/// </summary>
		void UpdateUserInfo()
		{
			view.SetHardCurrency( user.HardCurrency );
			view.SetSoftCurrency( user.SoftCurrency );
			view.SetFighterLevel( user.Fighter.Level );
			view.SetFighterXP( user.GetCurrentLevelXp(),user.GetXpToLevelUp() );
			view.SetUsername( user.Name );
			view.SetUserRank( user.Fighter.GetRankId(), user.Fighter.RankPoints );
		}

		void LaunchRankPanel()
		{
			// Lets DLS scripts open the leaderboard through the click handler, with a null source.
			OnLeaderboardSelected( null );
		}

		void OnLeaderboardSelected( object source )
		{
			// Opens the leaderboard, passing the app's active view as data and false as the last
			// flag.
			changeViewCommand.Execute( ViewType.LeaderboardPanel, PersistentSingleton<App>.Instance.activeView, false );
        }

        void OnUserInfoSelected( object source )
		{
			// The profile card opens only after the tutorial; its data wraps a fresh placeholder
			// object.
			if(Global.TutorialComplete)
			{
				UserInfoCardView.Data passthroughData = new UserInfoCardView.Data( new object() );
				popupFactory.CreatePopup( passthroughData );
			}
		}

		void OnRefreshView()
		{
			UpdateUserInfo();
		}
	}
}

/*
 * Shared launch sequence for fights. A subclass's Execute picks a GameController and calls
 * SetupFightController, which disables cameras, clears all views and loads the arena. When the
 * arena is ready, the fight controller and its UI and game views are created and wired. Once the
 * game view reports its cutscenes are initialised, the cameras come back, the controller is
 * published on App.fightController and the command completes.
 */
using System;
using Pellabex.Commands;
using Pellabex.UI;
using UnityEngine;
using Zenject;

namespace Pellabex.Quaneno
{
	public abstract class LaunchFightCommandHandler : AsyncCommandHandler<FightControllerConfig>
	{
		[Inject] protected FightUIView.Factory fightUiViewFactory;
		[Inject] protected FightGameView.Factory fightGameViewFactory;
		[Inject] protected FightController.Factory fightControllerFactory;
		[Inject] protected ViewRegistry viewRegistry;
		[Inject] protected ArenaManager arenaManager;
		
		[Inject] private CameraController cameraController;
		
		protected GameController gameController;
		private FightControllerConfig config;
		private FightGameView fightGameView;
		private FightController fightController;

		public abstract override void Execute(FightControllerConfig config);

		protected void SetupFightController(FightControllerConfig config, GameController gameController)
		{
			this.config = config;
			this.gameController = gameController;

			cameraController.DisableCameras();

			Application.targetFrameRate = "target_frame_rate".ToConfig<int>();
			Time.timeScale = 1f;
			
			viewRegistry.DestroyAll();
			
			arenaManager.ArenaLoadComplete += OnArenaLoadComplete;
			// A null config falls back to the "arena_market_night" arena, and Initialize below
			// still receives the null config.
			arenaManager.SetActiveArena(config == null ? "arena_market_night" : config.arenaId);
		}

		private void OnArenaLoadComplete(string arenaid)
		{
			// Unsubscribed first so a later arena load does not run this setup again.
			arenaManager.ArenaLoadComplete -= OnArenaLoadComplete;
			
			GC.Collect();
			
			fightController = fightControllerFactory.Create(gameController);
			FightUIView fightUIView = fightUiViewFactory.Create();
			fightGameView = fightGameViewFactory.Create();

			fightGameView.CutscenesInitialised += OnCutscenesInitialised;

			fightController.SetUIView(fightUIView);
			fightController.SetGameView(fightGameView);
			fightController.Initialize(config);
			
			viewRegistry.Add(fightUIView);
			viewRegistry.Add(fightGameView);
		}
		
		protected virtual void OnCutscenesInitialised()
		{
			fightGameView.CutscenesInitialised -= OnCutscenesInitialised;
			
			cameraController.EnableCameras();
			
			App.fightController = fightController;

			App.fightController.FightReady();

			OnComplete(null);
		}
	}
}

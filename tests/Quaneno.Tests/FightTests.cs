using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Pellabex.Audio;
using Pellabex.Quaneno;
using Pellabex.Quaneno.Controller;
using Pellabex.Quaneno.Enjin;
using Pellabex.Quaneno.Model;
using Pellabex.UI;
using UnityEngine;
using Xunit;
using Zenject;

namespace Quaneno.Tests
{
	// The training fight and its presentation: from the dojo's Training button through FightController
	// against TrainingAI to the result screen, and an exit back to the dojo.
	[Collection("Game")]
	public class FightTests : IDisposable
	{
		readonly Session session = new Session();
		readonly DiContainer container;

		public FightTests()
		{
			session.StartToMenuPastTutorial();
			container = Player.Find<SceneCompositionRoot>().Container;
		}

		public void Dispose() => session.Dispose();

		// The dojo from the sidebar, then its Training button: the save-before-fight sync, then LaunchTrainingFightCommand.
		static Fight Train(DiContainer container)
		{
			Assert.True(Player.Tap(Player.Find("movesButton/button")));
			Assert.True(Player.RunUntil(() => Player.Find<DojoView>() != null, 5f));
			Assert.True(Player.Tap(Player.Find<DojoView>().transform.Find("trainingButton").gameObject));
			Assert.True(Player.RunUntil(() => App.fightController != null, 10f), string.Join("\n", Player.Errors));
			return App.fightController.fight;
		}

		[Fact]
		public void TrainingFightFromTheDojoEndsOnTheResultScreen()
		{
			Fight fight = Train(container);
			Fighter user = App.fightController.UserFighter;
			var game = (GameController)typeof(FightController).GetField("gameController", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(App.fightController);
			var block = Player.Find<FightUIView>().shieldView.transform.Find("shieldButtonImage").gameObject;

			// Held block before the round starts is not taken.
			Player.Press(block);
			Assert.True(Player.RunUntil(() => fight.State == FightState.Fighting, 20f));
			Assert.False(user.tacticRunner.IsBlocking());
			Player.Release(block);

			// A tap on a charged tactic button reaches the engine.
			string pressed = null;
			Assert.True(Player.RunUntil(() => {
				var button = UnityEngine.Object.FindObjectsOfType<TacticButtonView>().FirstOrDefault(b => b.Tactic != null && !b.Tactic.Special && b.gameObject.activeInHierarchy);
				if (button != null) Player.Tap(button.gameObject);
				if (pressed == null && user.CurrentTactic != null && button != null && user.CurrentTactic.Id == button.Tactic.Id) pressed = button.Tactic.Id;
				return pressed != null;
			}, 20f));

			// A swipe over the swipe area, and a hold on the block button.
			bool swiped = false;
			user.OnSwipe += side => swiped = true;
			Assert.True(Player.RunUntil(() => { Player.Swipe(Player.Find<SwipeAreaView>().gameObject, new Vector2(-300, 0)); Player.RunFrames(1); return swiped; }, 10f));
			Assert.True(Player.RunUntil(() => { Player.Press(block); Player.RunFrames(1); return user.tacticRunner.IsBlocking(); }, 10f));
			Assert.True(Player.Release(block));
			Player.RunFrames(2);
			Assert.False(user.tacticRunner.IsBlocking());

			// The AI fights on to the end: the fight's views go and the result screen opens with the training result, won by
			// the side that took two rounds.
			Assert.True(Player.RunUntil(() => Player.Find<FightResultView>() != null, 400f), string.Join("\n", Player.Errors));
			Assert.Null(App.fightController);
			Assert.Null(Player.Find<FightGameView>());
			Assert.Equal(ResultScreenType.Training, game.Result.resultScreenType);
			var rounds = game.Result.Result.RoundResults;
			Assert.InRange(rounds.Count, 2, 3);
			var wins = game.Result.WinnerIndex == 0 ? FightRoundResultType.Wins0 : FightRoundResultType.Wins1;
			Assert.Equal(2, rounds.Count(r => r.ResultType == wins));

			// Its OK brings the dojo back.
			Assert.True(Player.RunUntil(() => Player.Tap("okButton") && container.Resolve<ViewLauncher>().CurrentView == ViewType.DojoPanel, 20f));
			Assert.True(Player.RunUntil(() => Player.Find<DojoView>() != null, 5f));
			Assert.Empty(Player.Errors.Where(e => !e.Contains("IVfxPooledObject") && !e.Contains("'gumPulse' is inactive")));
		}

		[Fact]
		public void ExitMidFightReturnsToTheDojo()
		{
			float music = AudioManager.GetAudioChannelVolume(AudioChannelType.Background0);
			Fight fight = Train(container);
			Assert.True(Player.RunUntil(() => fight.State == FightState.Fighting, 20f));

			Assert.True(Player.Tap(Player.Find<FightUIView>().exitButton.gameObject));
			Assert.True(Player.RunUntil(() => container.Resolve<ViewLauncher>().CurrentView == ViewType.DojoPanel, 10f), string.Join("\n", Player.Errors));
			Assert.Null(App.fightController);
			Assert.Null(Player.Find<FightUIView>());
			Assert.Equal(1f, Time.timeScale);
			// The dojo's music plays on at the volume it had before the fight.
			Assert.Equal(music, AudioManager.GetAudioChannelVolume(AudioChannelType.Background0));
		}

		// The pooled effects (Prefabs/Fight/*) carry what returns them: a hit's effect goes back once played, and neither
		// the boot nor the fight's end finds one without its IVfxPooledObject.
		[Fact]
		public void EffectsReturnToThePoolDuringAndAfterATrainingFight()
		{
			var leased = (List<GameObject>)typeof(FightEffectPoolManager).GetField("leasedObjects", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			Train(container);
			int hitsOut = 0;
			Assert.True(Player.RunUntil(() => { hitsOut = Math.Max(hitsOut, leased.Count(g => g.name == "combathit")); return Player.Find<FightResultView>() != null; }, 400f));
			Assert.InRange(hitsOut, 1, 2);
			Assert.Empty(leased);
			Assert.DoesNotContain(Player.Errors, e => e.Contains("does not implement IVfxPooledObject"));
		}

		// Every projectile the fight model fires has a pooled moving view (FightGameView looks it up by "moving_" + prefabId).
		[Fact]
		public void EveryFiredProjectileHasAPooledView()
		{
			GameData.Load();
			var pooled = typeof(FightEffectPoolManager).GetFields().Where(f => f.IsLiteral).Select(f => (string)f.GetValue(null)).ToList();
			var fired = TacticManager.Moves.Values.SelectMany(m => m.levels).SelectMany(l => l.Events ?? new MoveEvent[0]).OfType<MoveEventFire>().Select(e => e.prefabId).Distinct().ToList();
			Assert.NotEmpty(fired);
			Assert.All(fired, id => Assert.Contains("moving_" + id, pooled));
		}
	}
}

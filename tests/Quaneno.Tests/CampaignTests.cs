using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Pellabex.Quaneno;
using Pellabex.Quaneno.Enjin;
using Pellabex.Quaneno.Model;
using UnityEngine;
using Xunit;

namespace Quaneno.Tests
{
	// Campaign map fights (1v1) and the tutorial, from the map's play button through the fight to the
	// node's completion.
	[Collection("Game")]
	public class CampaignTests
	{
		static string Errors => string.Join("\n", Player.Errors);

		/// <summary>The menu for a user at map node index; the server's state agrees.</summary>
		static void StartToMenuAt(Session s, int index)
		{
			s.StartToLogin();
			s.Server.Users[Global.User.Id]["mapNodeIndex"] = Global.mapNodeIndex = index;
			Assert.True(Player.RunUntil(() => Player.Find<MainMenuView>() != null, 20f), Errors);
			Player.RunSeconds(1);
		}

		/// <summary>Opens the map from the sidebar and presses the current node's play button (its info box opens by itself).</summary>
		static Fight PlayCurrentNode()
		{
			Assert.True(Player.Tap("mapButton/button"));
			Player.RunSeconds(1);
			Assert.True(Player.Tap("info/playButton"));
			Assert.True(Player.RunUntil(() => App.fightController != null, 10f), Errors);
			return App.fightController.fight;
		}

		// Opens the dojo from the menu, selects the class's button and leaves, which saves the choice.
		static void ChooseInDojo(string fighterClass)
		{
			Assert.True(Player.Tap("movesButton/button"));
			Player.RunSeconds(0.5f);
			Assert.True(Player.Tap("DeckSelectionButton_" + fighterClass));
			Assert.True(Player.Tap("fightButton/button"));
			Player.RunSeconds(0.5f);
		}

		/// <summary>
		/// Fights to the result screen. For a win the user plays as a player does: holds the shield while the opponent's
		/// attack or projectile comes (as the screen shows it) and otherwise taps the tactic buttons (only charged ones act);
		/// for a loss the user's health is kept at 1 point (the engine's own state).
		/// </summary>
		static void FightToResult(Fight fight, bool win)
		{
			int frames = 0;
			Assert.True(Player.RunUntil(() => {
				if (fight.State == FightState.Fighting)
				{
					if (!win) foreach (Fighter f in fight.Teams[0].Fighters) f.HealthPoints = Math.Min(f.HealthPoints, 1);
					Fighter foe = fight.Teams[1].Fighters[0];
					var move = foe.GetCurrentMoveInfo();
					bool threat = win && (move != null && move.IsAttack && foe.CurrentMoveFrame < move.LastImpactFrame || fight.ProjectileWillImpact(foe.Opponent, 150));
					var shield = Player.Find<FightUIView>().shieldView.transform.Find("shieldButtonImage").gameObject;
					if (threat) Player.Press(shield); else Player.Release(shield);
					if (win && !threat && ++frames % 5 == 0)
						foreach (var button in UnityEngine.Object.FindObjectsOfType<TacticButtonView>().Where(b => b.Tactic != null && b.gameObject.activeInHierarchy))
							Player.Tap(button.gameObject);
				}
				return App.fightController == null && Player.Find<FightResultView>() != null;
			}, 300f), Errors);
		}

		// The docks node unlocks the gladiator: the map shows its portrait on the node and in the node's box; the node won by
		// play completes and the result reveals the fighter; its OK returns to the map, and the dojo lists the gladiator,
		// whose class button selects it, saved on leaving.
		[Fact]
		public void WonNodeFightUnlocksItsFighterWhoseClassIsSavedFromTheDojo()
		{
			using var s = new Session();
			StartToMenuAt(s, Global.TutorialChapterCount);
			var user = s.Server.Users[Global.User.Id];
			Assert.True(Player.Tap("mapButton/button"));
			Player.RunSeconds(1);
			Assert.Equal("gladiator_portrait", Player.Find("MapNode4/fighterUnlockPortrait").GetComponent<UnityEngine.UI.Image>().sprite.name);
			Assert.Equal("gladiator_portrait", Player.Find("info/fighterUnlockPortrait").GetComponent<UnityEngine.UI.Image>().sprite.name);
			Assert.True(Player.Tap("info/playButton"));
			Assert.True(Player.RunUntil(() => App.fightController != null, 10f), Errors);
			FightToResult(App.fightController.fight, true);
			// The server completed the node: the next one opens and the gladiator is the user's.
			Assert.Equal(5, (int)user["mapNodeIndex"]);
			Assert.Equal(5, Global.mapNodeIndex);
			Assert.Contains("gladiator", user["fighter"]["classIds"].Select(c => (string)c));
			Assert.True(Player.RunUntil(() => Player.Texts().Contains("GLADIATOR UNLOCKED!"), 30f), Errors);
			// The result screen's OK returns to the map.
			Assert.True(Player.RunUntil(() => Player.Tap("okButton"), 30f), Errors);
			Assert.True(Player.RunUntil(() => Player.Find("MapNode5") != null, 10f), Errors);
			Player.RunSeconds(1);
			Assert.Equal("openSprite", Player.Find("MapNode4").GetComponent<MapNodeView>().icon.sprite.name);
			Assert.Equal("selectedSprite", Player.Find("MapNode5").GetComponent<MapNodeView>().icon.sprite.name);
			Assert.False(Global.tryingNode);

			ChooseInDojo("gladiator");
			Assert.Equal(3, (int)user["fighter"]["classIndex"]);
			// The unlock brought its revealed tactic, and the class fights with its start deck.
			Assert.Contains(Global.User.Fighter.tactics, t => t.Id == "mortar_bot");
			Assert.Equal(5, user["fighter"]["tactics"].Count(t => (int)t["indexes"][3] >= 0));
		}

		// A lost node fight sends no completion: the node stays the current one and nothing is granted.
		[Fact]
		public void LostNodeFightDoesNotCompleteTheNode()
		{
			using var s = new Session();
			StartToMenuAt(s, Global.TutorialChapterCount);
			var user = s.Server.Users[Global.User.Id];
			ChooseInDojo("fisherman");
			FightToResult(PlayCurrentNode(), false);
			Assert.Contains("You lose", Player.Texts());
			// The node fought as the sackman; after the loss the user is the fisherman chosen in the dojo again.
			Assert.Equal(1, Global.User.Fighter.ClassIndex);
			Assert.False(Global.mapLastNodeSuccessful);
			Assert.Equal(4, Global.mapNodeIndex);
			Assert.Equal(4, (int)user["mapNodeIndex"]);
			Assert.NotNull(user["_mapNode"]);
			Assert.DoesNotContain(user["_rewards"] ?? new JArray(), r => (string)r["rewardId"] == "crate_map");
		}

		[Fact]
		public void NewUsersTutorialRunsItsChaptersToCompletion()
		{
			using var s = new Session();
			s.StartToMenu();
			Player.RunSeconds(1);
			Assert.False(Global.TutorialComplete);
			var user = s.Server.Users[Global.User.Id];
			for (int chapter = 1; chapter <= Global.TutorialChapterCount; chapter++)
			{
				// The chapter's fight against the training dummy: its script hands out the first hit and finishes the node.
				Fight fight = PlayCurrentNode();
				Assert.Equal("scarecrow", fight.Teams[1].Fighters[0].Class);
				Assert.True(Player.RunUntil(() => Player.Texts().Contains("Tap a move to hit the scarecrow!"), 20f), Errors);
				FightToResult(fight, true);
				Assert.Equal(chapter, (int)user["mapNodeIndex"]);
				// OK (through the result's steps) returns to the map, where the chapter's menu script shows its overlay:
				// the next lesson, or the tutorial's end.
				string overlay = chapter < Global.TutorialChapterCount ? "Well done! Your next lesson waits on the map." : "Training complete: the city is yours to fight for.";
				Assert.True(Player.RunUntil(() => Player.Texts().Contains(overlay) || !Player.Tap("okButton") && false, 30f), "chapter " + chapter + ": " + string.Join(" | ", Player.Texts()));
				Player.RunSeconds(1);
				Assert.Equal(chapter, Global.mapNodeIndex);
				// A tap on the overlay dismisses it.
				Assert.True(Player.RunUntil(() => { Player.Tap("AppMessagePanel"); return Player.Find<MessagePanelView>() == null; }, 5f), Errors);
			}
			Assert.True(Global.TutorialComplete);
			Assert.Equal("The Docks", Player.Find<MapUIView>().info.GetComponentsInChildren<TMPro.TMP_Text>().First(t => t.name == "nodeTitle").text);
		}
	
		// The scroller (raid) node played: the user taps the nearest living opponent to fight it and a charged card while no
		// move is under way; both opponents fight back, each drops its loot card as it dies (the stage's chances are 1), and
		// the last death wins the node with the loot gathered.
		[Fact]
		public void ScrollerNodeIsWonByPlayWithLootOnEachDeath()
		{
			using var s = new Session();
			StartToMenuAt(s, 5);
			var user = s.Server.Users[Global.User.Id];
			// The fisherman chosen in the dojo, the stage lost as the sackman it forces: OK returns to the map, the user the fisherman.
			ChooseInDojo("fisherman");
			FightToResult(PlayCurrentNode(), false);
			Assert.Equal(1, Global.User.Fighter.ClassIndex);
			Assert.True(Player.RunUntil(() => Player.Tap("okButton"), 30f), Errors);
			Player.RunSeconds(1);
			Fight fight = PlayCurrentNode();
			Assert.True(fight.scrollerMode);
			Assert.True(Player.RunUntil(() => fight.State == FightState.Fighting, 20f), Errors);
			Fighter me = App.fightController.UserFighter;
			var opponents = fight.Teams[1].Fighters;
			Assert.Equal(new[] { "rogue", "fisherman" }, opponents.Select(f => f.Class));
			int loots = 0, cards = 0, opponentTactics = 0;
			Pellabex.Quaneno.Net.NetworkManager.OnGameClientMessage += (command, data) => loots += command == Pellabex.Quaneno.Net.ServerCommand.GetMapNodeLoot ? 1 : 0;
			foreach (Fighter f in opponents) f.OnTacticAdded += (o, t) => opponentTactics++;
			Assert.True(Player.RunUntil(() => {
				if (fight.State == FightState.Fighting)
				{
					var near = UnityEngine.Object.FindObjectsOfType<FighterView>().Where(v => opponents.Contains(v.fighter) && !v.fighter.DeadCertified).OrderBy(v => Math.Abs(v.fighter.Position.x - me.Position.x)).FirstOrDefault();
					if (near != null && near.fighter != me.Opponent) Assert.True(Player.Tap(near.gameObject));
					var card = UnityEngine.Object.FindObjectsOfType<TacticButtonView>().FirstOrDefault(b => me.Deck.Hand.Contains(b.Tactic) && b.Tactic.CanTrigger());
					if (card != null && me.tacticRunner.DefaultTacticRunning()) Player.Tap(card.gameObject);
				}
				if (cards < loots && UnityEngine.Object.FindObjectsOfType<FightLootView>().Length > 0) cards++;
				return Player.Find<FightResultView>() != null;
			}, 120f), Errors);
			Assert.Contains("You win!", Player.Texts());
			Assert.True(opponentTactics > 0);
			Assert.Equal(2, loots);
			Assert.Equal(2, cards);
			Assert.Equal(6, (int)user["mapNodeIndex"]);
			Assert.Equal(6, Global.mapNodeIndex);
			var loot = (Pellabex.Quaneno.Net.CompleteMapNodeMessage)Global.mapLastNodeLoot;
			Assert.Equal(2, loot.lootEquipments.Length + loot.lootDyes.Length);
			Assert.DoesNotContain(Player.Errors, e => !e.Contains("'gumPulse' is inactive"));
		}

		// The tutorial's "next lesson" overlay left open while the player plays the next chapter: it closes in that fight,
		// where its script's call to the map (MapView.EnableCurrentNodePulse) must not reach the map that has gone.
		[Fact]
		public void TutorialOverlayClosedAfterTheMapHasGoneCallsNothingOnIt()
		{
			using var s = new Session();
			s.StartToMenu();
			Player.RunSeconds(1);
			FightToResult(PlayCurrentNode(), true);
			Assert.True(Player.RunUntil(() => Player.Texts().Contains("Well done! Your next lesson waits on the map.") || !Player.Tap("okButton") && false, 30f), Errors);
			Player.RunSeconds(1);
			FightToResult(PlayCurrentNode(), true);
			Assert.Null(Player.Find<MessagePanelView>());
			Assert.DoesNotContain(Player.Errors, e => e.Contains("MapView"));
		}

		// The result screen's reward step for each map-side result type: a won fight's server reward shows as its crate
		// (CrateAssetBuilder puts the crate's model in the capsule) and then its name; OK then opens the map.
		[Fact]
		public void ResultScreenShowsTheRewardCrateForEachMapResultType()
		{
			using var s = new Session();
			StartToMenuAt(s, Global.TutorialChapterCount);
			var launcher = Player.Find<Zenject.SceneCompositionRoot>().Container.Resolve<Pellabex.UI.ViewLauncher>();
			foreach (var type in new[] { ResultScreenType.MapVS, ResultScreenType.MapScroller, ResultScreenType.Tutorial })
			{
				var rounds = new FightResult();
				rounds.AddRoundResult(new FightRoundResult(1, FightRoundResultType.Wins0, ResultIconViewType.Victory, 600));
				launcher.ChangeView(Pellabex.UI.ViewType.FightResults, new FightResultData {
					resultScreenType = type, Result = rounds, fighter = Global.User.Fighter, UserFighters = new[] { Global.User.Fighter },
					Rewards = new[] { new Pellabex.Quaneno.Net.FighterRewardData { rewardId = "crate_map", rank = 11 } } });
				Assert.True(Player.RunUntil(() => Player.Find("okButton") != null, 20f), type + ": " + Errors);
				Assert.Contains("You win!", Player.Texts());
				Assert.Contains("Map Crate", Player.Texts());
				Assert.Contains(UnityEngine.Object.FindObjectsOfType<FightResultCapsuleView>(), c => c.GetComponentsInChildren<Transform>().Any(t => t.name.StartsWith("crate_model")));
				Assert.True(Player.Tap("okButton"));
				Assert.True(Player.RunUntil(() => launcher.CurrentView == Pellabex.UI.ViewType.MapView, 10f), type + ": " + Errors);
			}
		}
}
}

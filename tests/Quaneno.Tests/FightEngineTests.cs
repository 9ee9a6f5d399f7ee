/*
 * Plays a whole fight between two one-fighter teams by calling Fight.Update once per frame from a
 * seeded start. The nested Run holds the settings and collects results through the fight's events:
 * round outcomes, the first hand, projectile hits, blocked damage, and a per-frame trace of each
 * fighter's position, health and move. Think feeds inputs before each update according to Mode.
 * Each test builds a Run, calls Play, and asserts on what it collected; two runs with the same
 * seed are compared trace for trace.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Pellabex.Quaneno;
using Pellabex.Quaneno.Enjin;
using Pellabex.Quaneno.Net;
using UnityEngine;
using Xunit;

namespace Quaneno.Tests
{
	/// <summary>The fight engine on the shipped fight model, stepped frame by frame as the fight host does.</summary>
	[Collection("Game")]
	public class FightEngineTests
	{
		enum Input { Both, OneFireball, PunchIntoBlock }

		class Run
		{
			public Input Mode;
			/// <summary>
			/// RoundDuration counts frames, so the default is 99 * 60 = 5940. Winner starts at -2,
			/// outside the 0..1 range the tests assert, so a fight that never reports a round fails
			/// InRange.
			/// </summary>
			public int Seed, RoundDuration = 99 * 60, Rounds = 3, Winner = -2, ProjectileHits;
			public bool Finished;
			public List<string> Results = new List<string>(), Opening = new List<string>();
			public List<int> BlockedDamage = new List<int>();
			public StringBuilder Trace = new StringBuilder();
			public Team[] Teams;
			/// <summary>
			/// The card picks use their own generator seeded with Seed + 1. They repeat for the
			/// same Seed without drawing from the fight's SeededRandom generators.
			/// </summary>
			MersenneTwister ai;

			static User MakeUser(int id, string name)
			{
				var user = new User(id, name);
				user.Init(JsonUtility.FromJson<UserData>("{\"id\":" + id + ",\"name\":\"" + name + "\",\"fighter\":{\"classId\":\"sackman\",\"classIds\":[\"sackman\"],\"level\":1,\"tactics\":["
					+ "{\"id\":\"punch\",\"level\":1,\"indexes\":[0]},{\"id\":\"low_kick\",\"level\":1,\"indexes\":[0]},{\"id\":\"double_punch\",\"level\":1,\"indexes\":[0]},"
					+ "{\"id\":\"fireball\",\"level\":1,\"indexes\":[0]},{\"id\":\"auto_block\",\"level\":1,\"indexes\":[0]},{\"id\":\"super_punch\",\"level\":1,\"indexes\":[0]}]}}"));
				return user;
			}

			public Run Play()
			{
				// The post-round loop waits for timeScale to come back to 1, so every run starts
				// from 1 rather than from whatever the last fight left behind.
				Time.timeScale = 1f;
				// Both static generators take the same Seed, which is what makes two runs with
				// equal seeds produce identical traces.
				SeededRandom.Init(Seed);
				SeededRandom.InitFightGenerator(Seed);
				ai = new MersenneTwister(Seed + 1);
				var fight = new Fight { Width = 800 };
				var t0 = new TeamConfig(0, 0);
				t0.AddFighter(new FighterConfig(MakeUser(1, "left"), new Point3D(90, 180, 90), "sackman", true));
				var t1 = new TeamConfig(1, 1);
				t1.AddFighter(new FighterConfig(MakeUser(2, "right"), new Point3D(90, 180, 90), "sackman", true));
				Teams = new[] { new Team(t0, fight), new Team(t1, fight) };
				fight.Initialize(800, 400, Rounds, RoundDuration, Teams, 2, 4, 30, 10f, false);
				bool roundOver = false, pauseOver = false;
				// Handlers are attached after Initialize and before the first PrepareRound. A
				// round result reads like "winner=0 Timeout"; roundOver ends the inner loop and
				// Finished ends the outer one.
				fight.OnRoundFinished += (finished, winner, type) => { Results.Add("winner=" + winner + " " + type); roundOver = true; Finished = finished; Winner = winner; };
				fight.OnEndKnockoutPause += () => pauseOver = true;
				fight.OnImpactHit += (impact, point) => { if (impact is Projectile) ProjectileHits++; };
				fight.OnImpactReceived += (f, impact, damage, blocked) => { if (blocked) BlockedDamage.Add(damage); };
				int frames = 0;
				// The 36000 cap counts only traced frames, so a fight that never finishes still
				// stops. The untraced updates after each round are not counted.
				while (!Finished && frames < 36000) {
					fight.PrepareRound();
					// The opening hand is read only in the first round, after PrepareRound and
					// before StartRound.
					if (frames == 0) foreach (Tactic card in Teams[0].Fighters[0].Deck.Hand) Opening.Add(card.Id);
					fight.StartRound();
					// The flags are cleared after StartRound so that events from the last round
					// cannot end this one.
					roundOver = pauseOver = false;
					while (!roundOver && frames < 36000) {
						Think(frames);
						fight.Update();
						frames++;
						// Each frame appends one entry per fighter in the form "x with two
						// decimals,health,move id;", for example "120.00,100,<move id>;".
						foreach (Team team in Teams)
							foreach (Fighter f in team.Fighters)
								Trace.Append(f.Position.x.ToString("F2")).Append(',').Append(f.HealthPoints).Append(',').Append(f.CurrentMove.id).Append(';');
					}
					while (!Finished && !pauseOver) fight.Update();
					while (!Finished && Time.timeScale != 1f) fight.Update();
					// After a round the loop updates until the knockout pause ends, then until
					// timeScale is back to 1, then once more before the next PrepareRound. All
					// three steps are skipped once the fight is Finished.
					if (!Finished) fight.Update();
				}
				fight.ShowResults();
				return this;
			}

			/// <summary>
			/// Think receives the number of frames already played, so its first call sees frame 0.
			/// </summary>
			void Think(int frame)
			{
				Fighter left = Teams[0].Fighters[0], right = Teams[1].Fighters[0];
				switch (Mode) {
				case Input.Both:
					// Every 20 frames each fighter plays its special if ready, else a random ready card.
					foreach (Fighter f in new[] { left, right }) {
						// Left acts on frames 0, 20, 40… and right on 10, 30, 50…, so the two
						// never act on the same frame.
						if (frame % 20 != (f == left ? 0 : 10)) continue;
						string id = null;
						if (f.Deck.SpecialTactic != null && f.IsTacticReady(f.Deck.SpecialTactic.Id)) id = f.Deck.SpecialTactic.Id;
						else {
							var ready = new List<string>();
							foreach (Tactic card in f.Deck.Hand) if (card != null && f.IsTacticReady(card.Id)) ready.Add(card.Id);
							if (ready.Count > 0) id = ready[ai.Next(0, ready.Count)];
						}
						if (id != null) f.AddTactic(id, f.GetLevelForTactic(id));
					}
					break;
				case Input.OneFireball:
					if (frame == 5) left.AddTactic("fireball", 1);
					break;
				case Input.PunchIntoBlock:
					// Right enters its block on frame 1. On frame 2 left's hand slot 0 is set to
					// punch before the punch is added, so the punch lands on a fighter that is
					// already blocking.
					if (frame == 1) right.AddTactic("block_start", 1);
					if (frame == 2) {
						left.Deck.SetHandTactic(0, "punch");
						left.AddTactic("punch", 1);
					}
					break;
				}
			}
		}

		public FightEngineTests()
		{
			// xUnit builds a new instance for every test, so the data load and this setting happen
			// before each test.
			GameData.Load();
			Global.mapNodeIndex = Global.TutorialChapterCount; // tutorial complete: card readiness is checked
		}

		[Fact]
		public void FightEndsWithAWinnerAndReplaysTheSameFromTheSameSeed()
		{
			var a = new Run { Seed = 1234, Mode = Input.Both }.Play();
			Assert.True(a.Finished);
			Assert.InRange(a.Winner, 0, 1);
			Assert.Contains(a.Results, r => r.EndsWith("Victory") || r.EndsWith("Perfect"));
			// Three rounds are played, so the winning team needs two victories.
			Assert.Equal(2, a.Teams[a.Winner].Victories);
			var b = new Run { Seed = 1234, Mode = Input.Both }.Play();
			Assert.Equal(a.Trace.ToString(), b.Trace.ToString());
			// A different seed must change the trace, which shows the seed actually drives the
			// fight.
			Assert.NotEqual(a.Trace.ToString(), new Run { Seed = 98765, Mode = Input.Both }.Play().Trace.ToString());
			// Over a few fights the deck's last card, double_punch, opens a round in the player's hand too.
			Assert.Contains("double_punch", new[] { 1, 2, 3, 4, 5 }.SelectMany(seed => new Run { Seed = seed, Rounds = 1, RoundDuration = 1 }.Play().Opening));
		}

		[Fact]
		public void AProjectileHitsAndTheLessHurtFighterWinsOnTime()
		{
			// A single 300-frame round with one fireball on frame 5. Nothing else attacks, so
			// exactly one projectile hit is expected and the round ends on time with team 0 ahead.
			var run = new Run { Seed = 7, Mode = Input.OneFireball, RoundDuration = 300, Rounds = 1 }.Play();
			Assert.Equal(1, run.ProjectileHits);
			Assert.Equal(new[] { "winner=0 Timeout" }, run.Results);
			Assert.True(run.Teams[1].Fighters[0].HealthPoints < run.Teams[0].Fighters[0].HealthPoints);
		}

		[Fact]
		public void ABlockedHitDealsTheBlockPercentageOfItsDamage()
		{
			var run = new Run { Seed = 7, Mode = Input.PunchIntoBlock, RoundDuration = 400, Rounds = 1 }.Play();
			Assert.NotEmpty(run.BlockedDamage);
			// Each blocked punch is expected to deal 10 * 30 / 100 = 300 / 100 = 3 in integer
			// arithmetic.
			Assert.All(run.BlockedDamage, d => Assert.Equal(10 * 30 / 100, d));
			// Right's health must be 100 less 3 per blocked hit, so any unblocked damage would
			// break it; two blocked hits, for example, leave 94.
			Assert.Equal(100 - 3 * run.BlockedDamage.Count, run.Teams[1].Fighters[0].HealthPoints);
		}
	}
}

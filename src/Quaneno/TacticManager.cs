/*
 * Loads the move model and tactic data and builds Tactic objects from them. Init clears the move
 * and tactic maps and starts an asynchronous download of the move model. When the download
 * completes, moves are deserialized and prepared, tactics and their per-level parameters are
 * copied from StaticModelManager, and OnInit fires; on failure OnError fires instead. All state is
 * static, so the lookups depend on that load having finished before they are used. Damage and stun
 * figures are summed from the impact events of the moves a tactic uses at a given level.
 */
using Pellabex.Assets;
using Pellabex.Quaneno.Enjin;
using System.Collections.Generic;
using Pellabex.Utils;

namespace Pellabex.Quaneno
{
    public class TacticManager
    {
        public delegate void OnInitEventHandler();
        /// <summary>
        /// Static events raised when the download finishes: OnInit after all maps are filled,
        /// OnError when the download failed.
        /// </summary>
        public static event OnInitEventHandler OnInit;
        public delegate void OnErrorEventHandler();
        public static event OnErrorEventHandler OnError;

        private static Dictionary <string, Move> moves = new Dictionary<string, Move>();
        private static Dictionary<string, MoveTacticInfo[]> tacticInfoLibrary = new Dictionary<string, MoveTacticInfo[]>();
        private static Dictionary<string, SMTactic> tactics = new Dictionary<string, SMTactic>();
        /// <summary>
        /// For each tactic id, an 11-slot array indexed by tactic level; slots with no parameters
        /// stay null.
        /// </summary>
        private static Dictionary<string, SMTacticParameters[]> tacticParameters = new Dictionary<string, SMTacticParameters[]>();

        private static AssetDownloader.OnCompleteEventHandler AssetDownloaderCompleteEventHandler;
        private static AssetDownloader.OnCompleteEventHandler AssetDownloaderEventHandler;

        private static Dictionary<string, int> moveCountPerTactic;

        public static Dictionary<string, SMTactic> Tactics
        {
            get { return tactics; }
        }

        public static Dictionary<string, Move> Moves
        {
            get { return moves; }
        }

        /// <summary>
        /// Replaces the move, tactic-info and tactic maps with empty ones, so the Add calls into
        /// tacticInfoLibrary and tactics do not meet ids from an earlier load.
        /// </summary>
        public static void Init()
        {
            moves = new Dictionary<string, Move>();
            tacticInfoLibrary = new Dictionary<string, MoveTacticInfo[]>();
            tactics = new Dictionary<string, SMTactic>();
            LoadEnjinModel();
        }
        
        private static void LoadEnjinModel()
        {
            int version = StaticModelManager.Version;
            string staticBaseUri = ConfigManager.GetConfig<string>("static_base_uri");
            string enjinModelPath = ConfigManager.GetConfig<string>("enjin_model_path");
            // The base URI and model path are joined, and the result is used as a format string
            // with the static model version as {0}. For example, a joined path ending
            // "model_{0}.dat" with version 7 ends "model_7.dat". A path without {0} is used
            // unchanged.
            string path = string.Format(string.Format("{0}{1}", staticBaseUri, enjinModelPath), version);
            // Uses LoadOnly mode with the shared retry count; completion arrives through
            // OnComplete.
            AssetDownloader assetDownloader = new AssetDownloader("enjin_model", path, AssetDownloaderMode.LoadOnly, AssetManager.DownloadRetries);
            assetDownloader.OnComplete += AssetDownloaderOnComplete;
            assetDownloader.Download();
        }

        private static void AssetDownloaderOnComplete(AssetDownloader source, bool failed)
        {
            // Unsubscribes first, so this handler runs only once for this downloader.
            source.OnComplete -= AssetDownloaderOnComplete;
            if (failed)
            {
                if (OnError != null)
                {
                    OnError();
                }
                return;
            }

            // Moves are filled before tactics, and OnInit fires only after both.
            PopulateMoves(source.Data as string);
            PopulateTactics();

            if (OnInit != null)
            {
                OnInit();
            }
        }

        /// <summary>
        /// Replaces moves with the deserialized map. Then, for each move, it builds the move's
        /// tactic info and calls Init on every event of every level, passing the owning move.
        /// </summary>
        private static void PopulateMoves(string enjinModelData)
        {
            moves = SerializationUtils.Deserialize(enjinModelData) as Dictionary<string, Move>;
            foreach (string id in moves.Keys)
            {
                AddTacticInfoForMove(moves[id]);
                for (int m = 0; m < moves[id].GetLevelCount(); m++)
                {
                    MoveLevel level = moves[id].GetLevel(m);
                    for (int i = 0; i < level.Events.Length; i++)
                    {
                        level.Events[i].Init(moves[id]);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one MoveTacticInfo per level index, 0 to GetLevelCount()-1, keyed by move id;
        /// Dictionary.Add throws if that id already has an entry.
        /// </summary>
        private static void AddTacticInfoForMove(Move move)
        {
            MoveTacticInfo[] moveTacticInfo = new MoveTacticInfo[move.GetLevelCount()];
            for (int i = 0; i < move.GetLevelCount(); i++)
            {
                moveTacticInfo[i] = new MoveTacticInfo(move, i);
            }
            tacticInfoLibrary.Add(move.id, moveTacticInfo);
        }

        private static void PopulateTactics()
        {
            // Tactics are re-keyed by their own Id rather than the static model key; a duplicate
            // Id makes Add throw.
            Dictionary<string, SMTactic> s_tactics = StaticModelManager.GetStaticModel<SMTactic>();

            foreach (string id in s_tactics.Keys)
            {
                tactics.Add(s_tactics[id].Id, s_tactics[id]);
            }

            Dictionary<string, SMTacticParameters> parameters = StaticModelManager.GetStaticModel<SMTacticParameters>();

            foreach (string id in parameters.Keys)
            {
                string tacticId = parameters[id].Tactic.Id;
                int level = parameters[id].Level;

                if (!tacticParameters.ContainsKey(tacticId))
                {
                    // Only slots 0 to 10 exist, so a Level of 11 or more throws
                    // IndexOutOfRangeException. A later entry for the same tactic and level
                    // overwrites the earlier one.
                    tacticParameters.Add(tacticId, new SMTacticParameters[11]);
                }

                tacticParameters[tacticId][level] = parameters[id];
            }
        }

        /// <summary>
        /// Adds a single move and its tactic info; a move id already present makes Add throw.
        /// </summary>
        private static void AddMove(Move move)
        {
            moves.Add(move.id, move);
            AddTacticInfoForMove(move);
        }

        /// <summary>
        /// An unknown id gives null. A level past the last stored one is clamped to the last; for
        /// example, with 3 levels a request for level 5 returns index 2.
        /// </summary>
        public static MoveTacticInfo GetTacticInfo(string id, int level)
        {
            if (tacticInfoLibrary.ContainsKey(id))
            {
                if (tacticInfoLibrary[id].Length > level)
                {
                    return tacticInfoLibrary[id][level];
                }
                return tacticInfoLibrary[id][tacticInfoLibrary[id].Length - 1];
            }
            return null;
        }

        /// <summary>
        /// Sums baseDamage over the impact events. Swipe ids, or a level whose parameters list no
        /// moves, give 0.
        /// </summary>
        public static int GetTacticBaseDamage(string id, int level)
        {
            int damage = 0;
            List<MoveEventImpact> moveEventImpacts = GetMoveEventImpacts(id, level);
            if (moveEventImpacts != null)
            {
                foreach (MoveEventImpact moveEventImpact in moveEventImpacts)
                {
                    damage += moveEventImpact.baseDamage;
                }
            }
            return damage;
        }

        /// <summary>
        /// Sums stunTime over the impact events and divides by 60, so impacts of 90 and 30 give 2.
        /// A total of zero or below returns 0.
        /// </summary>
        public static float GetTacticStunTime(string id, int level)
        {
            float stunTime = 0;
            List<MoveEventImpact> moveEventImpacts = GetMoveEventImpacts(id, level);
            if (moveEventImpacts != null)
            {
                foreach (MoveEventImpact moveEventImpact in moveEventImpacts)
                {
                    stunTime += moveEventImpact.stunTime;
                }
                stunTime = stunTime > 0 ? stunTime / 60 : 0;
            }
            return stunTime;
        }

        /// <summary>
        /// Collects, in event order, the MoveEventImpact events of the move level a tactic uses.
        /// Swipe ids return null. mortar_bot reads the mortar move and break_kick reads its own
        /// move. Any other id takes its move list from tacticParameters and reads each listed
        /// move's events, returning null when that list is null.
        /// </summary>
        private static List<MoveEventImpact> GetMoveEventImpacts(string id, int level)
        {
            if (id == "swipe_left" || id == "swipe_right")
            {
                return null;
            }

            List<MoveEventImpact> moveEventImpacts = new List<MoveEventImpact>();

            if(id == "mortar_bot")
            {
                Move m = GetMove("mortar");
                // Tactic levels are 1-based here, since move level index is level - 1.
                // Move.GetLevel clamps the index, so level 0 reads the first level.
                MoveEvent[] moveEvents = m.GetLevel(level - 1).Events;
                for (int i = 0; i < moveEvents.Length; i++)
                {
                    if (moveEvents[i] is MoveEventImpact)
                    {
                        moveEventImpacts.Add((MoveEventImpact)moveEvents[i]);
                    }
                }
            }
            else if (id == "break_kick")
            {
                Move m = GetMove("break_kick");
                MoveEvent[] moveEvents = m.GetLevel(level - 1).Events;
                for (int i = 0; i < moveEvents.Length; i++)
                {
                    if (moveEvents[i] is MoveEventImpact)
                    {
                        moveEventImpacts.Add((MoveEventImpact)moveEvents[i]);
                    }
                }
            }
            else
            {
                // Parameters are indexed by level directly while move levels use level - 1, so
                // tactic level 3 reads parameter slot 3 and move level index 2.
                SMMove[] moves = tacticParameters[id][level].Moves;
                if (moves == null)
                {
                    return null;
                }
                foreach (SMMove move in moves)
                {
                    Move m = GetMove(move.Id);
                    MoveEvent[] moveEvents = m.GetLevel(level - 1).Events;
                    for (int i = 0; i < moveEvents.Length; i++)
                    {
                        if (moveEvents[i] is MoveEventImpact)
                        {
                            moveEventImpacts.Add((MoveEventImpact)moveEvents[i]);
                        }
                    }
                }
            }
            return moveEventImpacts;
        }

        /// <summary>
        /// Returns null for an id that is not loaded.
        /// </summary>
        public static Move GetMove(string id)
        {
            if (moves.ContainsKey(id))
            {
                return moves[id];
            }
            return null;
        }

        /// <summary>
        /// Builds a new Tactic for the id at the given level from its static data and parameters.
        /// Unknown ids and unrecognised Type strings give null, and SetLevel runs only on a tactic
        /// that was created.
        /// </summary>
        public static Tactic GetTactic(string id, int level)
        {
            Tactic tactic = null;

            if (tactics.ContainsKey(id))
            {
                SMTactic tacticPara = tactics[id];
                SMTacticParameters parameters = tacticParameters[id][level];

                string name = LocalisationManager.GetLocale(tacticPara.Name.Id);

                int cost = parameters.EnergyCost;
                int duration = parameters.Duration;

                string[] moveStrings;

                // A null move list becomes an empty array, so every constructor receives a
                // non-null array of move ids.
                if (parameters.Moves != null)
                {
                    moveStrings = new string[parameters.Moves.Length];
                    for (int i = 0; i < moveStrings.Length; i++)
                    {
                        moveStrings[i] = parameters.Moves[i].Id;
                    }
                }
                else
                {
                    moveStrings = new string[0];
                }

                // Type picks the class. SetFlag and DeployBot pass the tactic id again as an extra
                // argument. Counterattack wraps an inner MoveAndAttack built from the same moves,
                // with empty id and name, zero cost, false for both flags and 0 special cost.
                switch (tacticPara.Type)
                {
                    case "MoveAndAttack":
                        tactic = new MoveAndAttack(id, name, moveStrings, cost, tacticPara.Selectable, tacticPara.Special, parameters.SpecialCost);
                        break;
                    case "AutoBlock":
                        tactic = new AutoBlock(id, name, cost, new KeepOutOfRangeBlock(), duration, tacticPara.Selectable, tacticPara.Special, parameters.SpecialCost);
                        break;
                    case "DoMoves":
                        tactic = new DoMoves(id, name, moveStrings, cost, tacticPara.Selectable, tacticPara.Special, parameters.SpecialCost);
                        break;
                    case "TimedMultipleAttack":
                        tactic = new TimedMultipleAttack(id, name, cost, duration, moveStrings, tacticPara.Selectable, tacticPara.Special, tacticPara.FixedCount, parameters.SpecialCost);
                        break;
                    case "SetFlag":
                        tactic = new SetFlag(id, name, id, cost, duration, tacticPara.Selectable, tacticPara.Special, parameters.SpecialCost);
                        break;
                    case "Counterattack":
                        tactic = new Counterattack(id, name, cost, new KeepOutOfRange(), new MoveAndAttack(string.Empty, string.Empty, moveStrings, 0, false, false, 0), duration, tacticPara.Selectable, tacticPara.Special, parameters.SpecialCost);
                        break;
                    case "DeployBot":
                        tactic = new DeployBot(id, name, cost, tacticPara.Selectable, tacticPara.Special, parameters.SpecialCost, duration, id);
                        break;
                    case "DoBreakingMove":
                        tactic = new DoBreakingMove(id, name, moveStrings, cost, tacticPara.Selectable, tacticPara.Special, parameters.SpecialCost);
                        break;
                    case "DoMovesConditional":
                        tactic = new DoMovesConditional(id, name, moveStrings, cost, tacticPara.Selectable, tacticPara.Special, parameters.SpecialCost);
                        break;
                    case "MoveAndAttackConditional":
                        tactic = new MoveAndAttackConditional(id, name, moveStrings, cost, tacticPara.Selectable, tacticPara.Special, parameters.SpecialCost);
                        break;
                }
            }

            if (tactic != null)
            {
                tactic.SetLevel(level);
            }

            return tactic;
        }

        /// <summary>
        /// Bounds-checked lookup that returns null for an unknown tactic, a level beyond the 11
        /// slots, or a level with no parameters.
        /// </summary>
        public static SMTacticParameters GetTacticParameters(string tacticId, int level)
        {
            if (tacticParameters.ContainsKey(tacticId) && tacticParameters[tacticId].Length > level)
            {
                return tacticParameters[tacticId][level];
            }

            return null;
        }

        /// <summary>
        /// Returns the highest EnergyCost across all stored parameter slots, skipping empty ones,
        /// so costs of 2, 5 and 3 give 5. With no parameters loaded it returns int.MinValue.
        /// </summary>
        public static int MaxEnergyCost()
        {
            int maxEnergyCost = int.MinValue;
            foreach (SMTacticParameters[] arrayOfTacticParameters in tacticParameters.Values)
            {
                if (arrayOfTacticParameters != null)
                {
                    foreach (SMTacticParameters tacticParameters in arrayOfTacticParameters)
                    {
                        if (tacticParameters != null)
                        {
                            maxEnergyCost = UnityEngine.Mathf.Max(tacticParameters.EnergyCost, maxEnergyCost);
                        }
                    }
                }
            }
            return maxEnergyCost;
        }
    }
}

/*
 * Defines the event names as string constants on one class, so senders and listeners share a
 * single spelling. Each value repeats its constant's name, except ON_FIGHTER_SELECTED. The class
 * has no state or behaviour beyond these constants. A misspelt constant name fails to compile,
 * whereas a misspelt literal string would only fail to match at run time.
 */
namespace Pellabex.Quaneno
{
    /// <summary>
    /// Because these are const fields, the C# compiler copies their values into each assembly that
    /// uses them, so changing a value needs those assemblies to be rebuilt.
    /// </summary>
    public class DLSEvent
    {
        public const string BOOTSTRAP_COMPLETE = "BOOTSTRAP_COMPLETE";
        public const string BEGIN_TUTORIAL = "BEGIN_TUTORIAL";
        public const string FIGHT_STARTED = "FIGHT_STARTED";
        public const string FIGHT_INTRO_COMPLETE = "FIGHT_INTRO_COMPLETE";
        public const string ON_HIT_ENEMY = "ON_HIT_ENEMY";
        public const string ON_ENEMY_BLOCK = "ON_ENEMY_BLOCK";
        public const string ON_MOVE_TRIGGERED = "ON_MOVE_TRIGGERED";
        public const string ON_OPPONENT_DEFEATED =  "ON_OPPONENT_DEFEATED";
        public const string ON_BLOCK_TRIGGERED = "ON_BLOCK_TRIGGERED";
        public const string ON_BLOCK_RELEASE = "ON_BLOCK_RELEASE";
        public const string ON_BLOCK_SUCCESSFUL = "ON_BLOCK_SUCCESSFUL";
        public const string ON_USER_HIT = "ON_USER_HIT";
        public const string ON_SPECIAL_CHARGED = "ON_SPECIAL_CHARGED";
        public const string ON_SPECIAL_TRIGGERED = "ON_SPECIAL_TRIGGERED";
        public const string ON_SPECIAL_EXECUTED = "ON_SPECIAL_EXECUTED";
        public const string ON_FIGHT_RESULT_SCREEN = "ON_FIGHT_RESULT_SCREEN";
        public const string MESSAGE_PANEL_CLOSE = "MESSAGE_PANEL_CLOSE";
        public const string ON_CRATE_UNLOCK_STARTED = "ON_CRATE_UNLOCK_STARTED";
        public const string ON_MAP_ENTER = "ON_MAP_ENTER";
        public const string ON_OPEN_CRATE_SCENE_CLOSED = "ON_OPEN_CRATE_SCENE_CLOSED";
        public const string ON_CUTSCENE_COMPLETE = "ON_CUTSCENE_COMPLETE";
        public const string ON_USER_NAME_SELECTED = "ON_USER_NAME_SELECTED";
        public const string ON_PUSH_NOTIFICATION_MANAGER_INIT = "ON_PUSH_NOTIFICATION_MANAGER_INIT";
        public const string ON_CHAINED_TRACKED_COMPLETE = "ON_CHAINED_TRACKED_COMPLETE";
        public const string ON_CHAINED_MESSAGE_COMPLETE = "ON_CHAINED_MESSAGE_COMPLETE";
        public const string ON_CRATE_CLICK = "ON_CRATE_CLICK";
        public const string ON_CRATE_OPEN = "ON_CRATE_OPEN";
        public const string ON_SWIPE_LEFT = "ON_SWIPE_LEFT";
        public const string ON_SWIPE_RIGHT = "ON_SWIPE_RIGHT";
        public const string ON_CUSTOMISE_SELECT = "ON_CUSTOMISE_SELECT";
        public const string ON_DOJO_SELECT = "ON_DOJO_SELECT";
        public const string ON_CRATE_OPENING_VIEW_INIT = "ON_CRATE_OPENING_VIEW_INIT";
        public const string ON_CRATE_MENU_CLOSED = "ON_CRATE_MENU_CLOSED";
        public const string ON_TACTIC_TOOLBOX = "ON_TACTIC_TOOLBOX";
        public const string ON_TACTIC_UPGRADE = "ON_TACTIC_UPGRADE";
        public const string ON_TACTIC_USE = "ON_TACTIC_USE";
        public const string ON_TACTIC_UPGRADE_CLOSE = "ON_TACTIC_UPGRADE_CLOSE";
        public const string ON_CRATE_UNLOCK_POPUP = "ON_CRATE_UNLOCK_POPUP";
        public const string ON_CRATE_APPEAR = "ON_CRATE_APPEAR";
        public const string ON_GUILDS_SELECT = "ON_GUILDS_SELECT";
        public const string ON_SHOP_SELECT = "ON_SHOP_SELECT";
        public const string ON_PVP_SELECT = "ON_PVP_SELECT";
        public const string ON_ADD_CURRENCY_SELECT = "ON_ADD_CURRENCY_SELECT";
        public const string ON_DOJO_ENTER = "ON_DOJO_ENTER";
        public const string ON_FIGHT_BUTTON_CLICK = "ON_FIGHT_BUTTON_CLICK";
        public const string ON_MAP_SELECT = "ON_MAP_SELECT";
        public const string TRIGGER_DIALOG = "TRIGGER_DIALOG";
        public const string ON_FIGHTER_UNLOCK_CLOSED = "ON_FIGHTER_UNLOCK_CLOSED";
        public const string ON_TACTIC_ADDED_TO_DECK = "ON_TACTIC_ADDED_TO_DECK";
        /// <summary>
        /// Unlike the others, this value ends with an underscore and so does not equal its
        /// constant's name; compare against the constant rather than a retyped name.
        /// </summary>
        public const string ON_FIGHTER_SELECTED = "ON_FIGHTER_SELECTED_";
        public const string ON_MAIN_MENU_ENTER = "ON_MAIN_MENU_ENTER";
        public const string ON_USERNAME_NOT_SELECTED = "ON_USERNAME_NOT_SELECTED";
        public const string ON_BLOCK_STUN = "ON_BLOCK_STUN";
        public const string ON_MAP_INFO_BOX_ENTER = "ON_MAP_INFO_BOX_ENTER";
        public const string ON_MAP_PLAY_CLICK = "ON_MAP_PLAY_CLICK";

        /// <summary>
        /// Does nothing: constants are read through the type, so no instance is ever needed to use
        /// them.
        /// </summary>
        public DLSEvent()
        {
        }
    }
}

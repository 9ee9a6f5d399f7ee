namespace Pellabex.Quaneno
{
    /// <summary>
    /// Game controller states: None at zero, or Fight.
    /// </summary>
    public enum GameControllerState
    {
        None,
        Fight
    }
}

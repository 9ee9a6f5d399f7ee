namespace Pellabex.Quaneno
{
	/// <summary>
	/// Serializable modifiers: None at zero, Handicam, Shake or Rumble.
	/// </summary>
	[System.Serializable]
	public enum Modifier
	{
		None,
		Handicam,
		Shake,
		Rumble
	}
}

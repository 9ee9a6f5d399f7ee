namespace Pellabex.Quaneno
{
	/// <summary>
	/// Serializable sequence position: Pre at zero, or Post at one.
	/// </summary>
	[System.Serializable]
	public enum ModifierSequence
	{
		Pre,
		Post
	}
}

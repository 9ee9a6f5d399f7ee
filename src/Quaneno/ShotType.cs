namespace Pellabex.Quaneno
{
	/// <summary>
	/// Serializable shot types: close up, approach, wide angle or fixed.
	/// </summary>
	[System.Serializable]
	public enum ShotType
	{
		CloseUp,
		Approach,
		WideAngle,
		Fixed
	}
}

namespace Pellabex.Reflection
{
	/// <summary>
	/// How a ReflectionAction compares the stored PlayerPrefs value (left) with its configured one.
	/// </summary>
	public enum ReflectionActionConditionType
	{
		None = 0,
		Equal = 1,
		NotEqual = 2,
		GreaterThan = 3,
		GreaterThanOrEqual = 4,
		LowerThan = 5,
		LowerThanOrEqual = 6
	}
}

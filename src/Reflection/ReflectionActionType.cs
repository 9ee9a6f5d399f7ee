namespace Pellabex.Reflection
{
	/// <summary>
	/// What a ReflectionAction does. Stored as a number in serialized components, so members keep
	/// their values.
	/// </summary>
	public enum ReflectionActionType
	{
		None = 0,
		CallStaticClassMethod = 1,
		CallUnityStaticClassMethod = 2,
		SetStaticClassMember = 3,
		SetUnityStaticClassMember = 4,
		GetStaticClassMember = 5,
		GetUnityStaticClassMember = 6,
		SetGameObjectMonoBehaviourMemberWithName = 7,
		SetGameObjectMonoBehaviourMemberWithTag = 8,
		GetGameObjectMonoBehaviourMemberWithName = 9,
		GetGameObjectMonoBehaviourMemberWithTag = 10,
		CallGameObjectMonoBehaviourMemberWithName = 11,
		CallGameObjectMonoBehaviourMemberWithTag = 12
	}
}

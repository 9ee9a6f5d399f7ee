// Stand-in for Cinema Director's timeline items: the bases of the game's own cutscene events, the item attribute,
// the actor track group that names an event's actor, and the revert helpers.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CinemaDirector
{
	public enum CutsceneItemGenre
	{
		GlobalItem,
		ActorItem,
		MecanimItem
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class CutsceneItemAttribute : Attribute
	{
		public CutsceneItemAttribute(string category, string label, params CutsceneItemGenre[] genres)
		{
		}
	}

	public abstract class TimelineItem : MonoBehaviour
	{
		// Seconds into the cutscene at which the item fires.
		public float Firetime;

		internal abstract void Fire();
	}

	public abstract class CinemaGlobalEvent : TimelineItem
	{
		public abstract void Trigger();

		internal override void Fire()
		{
			Trigger();
		}
	}

	// Holds the actor that the actor events under it act on.
	public class ActorTrackGroup : MonoBehaviour
	{
		public Transform Actor;
	}

	public abstract class CinemaActorEvent : TimelineItem
	{
		public abstract void Trigger(GameObject actor);

		public virtual void Reverse(GameObject actor)
		{
		}

		public List<Transform> GetActors()
		{
			var actors = new List<Transform>();
			var group = GetComponentInParent<ActorTrackGroup>();
			if (group != null && group.Actor != null)
			{
				actors.Add(group.Actor);
			}
			return actors;
		}

		internal override void Fire()
		{
			foreach (var actor in GetActors())
			{
				Trigger(actor.gameObject);
			}
		}
	}
}

namespace CinemaDirector.Helpers
{
	public enum RevertMode
	{
		Revert,
		Finalize
	}

	public interface IRevertable
	{
		RevertMode EditorRevertMode { get; set; }
		RevertMode RuntimeRevertMode { get; set; }
		RevertInfo[] CacheState();
	}

	// A member's value to put back on a target when a cutscene reverts.
	public class RevertInfo
	{
		public RevertInfo(object owner, object target, string memberName, object value)
		{
			Owner = owner;
			Target = target;
			MemberName = memberName;
			Value = value;
		}

		public object Owner { get; private set; }
		public object Target { get; private set; }
		public string MemberName { get; private set; }
		public object Value { get; private set; }
	}
}

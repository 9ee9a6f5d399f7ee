// Stand-in for Zenject's injection attributes ([Inject], [Inject("id")], [Inject(Id = ...)], [PostInject]).
using System;

namespace Zenject
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Constructor)]
	public class InjectAttribute : Attribute
	{
		public InjectAttribute() { }
		public InjectAttribute(string id) { Id = id; }

		public string Id { get; set; }
	}

	// Marks a method the container calls once all of the object's injection is done.
	[AttributeUsage(AttributeTargets.Method)]
	public class PostInjectAttribute : Attribute
	{
	}
}

using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.UI
{
	/// <summary>
	/// Pooled layout entry.
	/// </summary>
	public abstract class PooledLayoutEntry : MonoBehaviour
	{
		/// <summary>
		/// Populate the specified data.
		/// </summary>
		/// <param name="data">Data.</param>
		public abstract void Populate(object data);
	}
}

/*
 * Empty MonoBehaviour base type in the Quaneno namespace with no members.
 */
using UnityEngine;
namespace Pellabex.Quaneno
{
	public class GameViewBase : MonoBehaviour {

	}
}

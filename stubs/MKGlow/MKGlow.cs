// Stand-in for the MKGlow camera effect component (plain: nothing is drawn).
using UnityEngine;

namespace MKGlowSystem
{
	public class MKGlow : MonoBehaviour
	{
	}
}

/*
 * Post effect contract with enable, disable and clear operations for callers.
 */
namespace Pellabex.Effects
{
	public interface IPostEffect
	{
		void Clear();
		void Disable();
		void Enable();
	}
}

/*
 * Deployment environments: development, staging and production, with Development as zero.
 */
namespace Pellabex.Quaneno.Admin
{
	public enum Environment
	{
		Development,
		Staging,
		Production
	}
}

/*
 * Declares an empty class with no members or behaviour.
 */
namespace Pellabex.Quaneno
{
    public class UngracefulExit
    {
    }
}

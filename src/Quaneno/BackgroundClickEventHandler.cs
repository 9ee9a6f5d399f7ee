/*
 * Background click callback, contravariant in the sender type it receives.
 */
namespace Pellabex.Quaneno
{
    public delegate void BackgroundClickEventHandler<in T>(T source);
}

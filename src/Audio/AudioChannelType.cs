/*
 * Names two background audio channels and one effects channel.
 */
namespace Pellabex.Audio
{
    public enum AudioChannelType
    {
        Background0 = 0,
        Background1,
        Effects
    }
}

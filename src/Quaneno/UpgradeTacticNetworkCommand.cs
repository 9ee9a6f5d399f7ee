/*
 * Network command whose payload is a string; it adds no members.
 */
using Pellabex.Audio;
using Pellabex.Commands;
using Pellabex.Quaneno.Net;
using Pellabex.Signals;

namespace Pellabex.Quaneno
{
    public class UpgradeTacticNetworkCommand : NetworkCommand<string>
    {

    }
}

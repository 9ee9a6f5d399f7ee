/*
 * Network command whose payload is an int; it adds no members.
 */
using Pellabex.Commands;
using Pellabex.Quaneno.Net;
using Zenject;

namespace Pellabex.Quaneno
{
    public class UnlockRewardNetworkCommand : NetworkCommand<int>
    {

    }
}

/*
 * Declares a handler type for user level info selection events, taking the sending object.
 */
using Zenject;
using TMPro;
using DG.Tweening;

using UnityEngine;
using UnityEngine.UI;

using Pellabex.UI;
using Pellabex.Utils.Extensions;
using Pellabex.Assets;

using Pellabex.Quaneno.Net;


namespace Pellabex.Quaneno
{
    public delegate void UserLevelInfoSelectedEventHandler(object source);
}

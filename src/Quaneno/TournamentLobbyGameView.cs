/*
 * Shows up to two fighter models in the tournament lobby, one on each side. Showing a side
 * destroys any model already there, instantiates a prefab for the class id and resets it at x -1
 * or +1 with its dyes and equipment. Hiding a side destroys its model and clears the field, so the
 * delayed show callback finds null and does nothing. Factory lets Zenject create this view.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using Pellabex.Quaneno.Enjin;
using Pellabex.Utils;

namespace Pellabex.Quaneno
{
    public class TournamentLobbyGameView : GameViewBase
    {
        private FighterView leftFighter;
        private FighterView rightFighter;

        [Inject]
        private CameraController cameraController;

        public void ShowLeftFighter(string classId, FighterDye dyeA, FighterDye dyeB, List<Pellabex.Quaneno.FighterEquipmentInstance> equipmentItems)
        {
            if (leftFighter != null)
            {
                HideLeftFighter();
            }
            leftFighter = StaticModelUtils.InstantiateFighterPrefabByClassId(classId);
            leftFighter.ResetForLobby(classId, new Vector3(-1f, 0f, 0f), Side.Left, dyeA, dyeB, equipmentItems);

            // The model is kept hidden for one frame and shown next frame, after ResetForLobby has
            // placed and dressed it, unless it was hidden meanwhile (the fight may start next frame).
            leftFighter.Hide();
            CoroutineManager.Instance.DelayFrame(() =>
            {
                // The field is read when the callback runs, so if the side was replaced in the
                // meantime, the newest model is the one shown.
                if (leftFighter != null) leftFighter.Show();
            });
        }

        public void HideLeftFighter()
        {
            if (leftFighter != null)
            {
                Destroy(leftFighter.gameObject);
            }
            // The field is cleared even when there was no model, so the next show and any pending
            // callback both see an empty side.
            leftFighter = null;
        }

        public void ShowRightFighter(string classId, FighterDye dyeA, FighterDye dyeB, List<Pellabex.Quaneno.FighterEquipmentInstance> equipmentItems)
        {
            if (rightFighter != null)
            {
                HideRightFighter();
            }
            rightFighter = StaticModelUtils.InstantiateFighterPrefabByClassId(classId);
            rightFighter.ResetForLobby(classId, new Vector3(1f, 0f, 0f), Side.Right, dyeA, dyeB, equipmentItems);

            // Same one-frame hide as on the left side.
            rightFighter.Hide();
            CoroutineManager.Instance.DelayFrame(() =>
            {
                if (rightFighter != null) rightFighter.Show();
            });
        }

        public void HideRightFighter()
        {
            if (rightFighter != null)
            {
                Destroy(rightFighter.gameObject);
            }
            rightFighter = null;
        }

        public class Factory : Zenject.GameObjectFactory<TournamentLobbyGameView>
        {
        }
    }
}

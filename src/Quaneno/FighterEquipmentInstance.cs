/*
 * Immutable grouping of an equipment item class, whether it should be colourised, and the dye to
 * apply, all set once in the constructor.
 */
using Pellabex.Utils;
using UnityEngine;

namespace Pellabex.Quaneno
{
	public class FighterEquipmentInstance
	{
		public FighterEquipmentInstance(FighterEquipmentItemClass fighterEquipmentItemClass, bool colorise, FighterDye dye)
		{
			FighterEquipmentItemClass = fighterEquipmentItemClass;
			Colorise = colorise;
			Dye = dye;
		}

		public FighterEquipmentItemClass FighterEquipmentItemClass { get; private set; }

		public bool Colorise { get; private set; }

		public FighterDye Dye { get; private set; }
	}
}

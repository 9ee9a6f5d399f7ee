/*
 * Menu game view type whose nested Factory adds nothing to GameObjectFactory.
 */
using UnityEngine;
using Zenject;

namespace Pellabex.Quaneno
{
	public class MenuGameView : GameViewBase 
	{
		public class Factory : GameObjectFactory<MenuGameView>
		{

		}

		void Start () 
		{

		}

		void Update () {
	
		}
	}
}

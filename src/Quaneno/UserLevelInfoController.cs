/*
 * On activation, unboxes passthroughData as a Vector3 world position, fills the view and places it
 * relative to that point; any other payload type makes the cast throw.
 */
using Pellabex.Quaneno;
using UnityEngine;
using Pellabex.UI;
using Zenject;


namespace Pellabex.Quaneno
{
	public class UserLevelInfoController : ControllerBase<UserLevelInfoView>
	{
		public UserLevelInfoController ()
		{
		}

		public override void Activate( object passthroughData, bool force )
		{
			Vector3 worldPosition = ( Vector3 )passthroughData;
			view.Populate();
			view.SetPositionRelativeToButton( worldPosition );
		}

		public override void Deactivate( bool force )
		{

		}

		void Start()
		{

		}
		
		void Update()
		{

		}
	}
}

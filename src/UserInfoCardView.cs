/*
 * Popup view for a user info card, with inspector-wired text fields, images and move objects for
 * guild, player and match statistics. Its nested factory creates the view and populates it with a
 * Data wrapper around any object. The factory then makes the view the active view of the injected
 * popup layer. Populate ends by calling SetUserData.
 */
using Pellabex.Quaneno.Net;
using Pellabex.UI;
using Zenject;
using TMPro;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

using Pellabex.Quaneno.Utils;
using Pellabex.Utils.Extensions;
using Pellabex.Assets;

/// <summary>
/// The generic argument ties PopupViewBase to the nested Data type, which fixes the argument type
/// taken by Populate and by the factory.
/// </summary>
public class UserInfoCardView : PopupViewBase<UserInfoCardView.Data>
{
	// ***************************************************************************
	// VARIABLES //////////////////////////////////////////////////////////////////
	// ***************************************************************************
	
	int playerIndex;

	// ***************************************************************************
	// INSPECTOR //////////////////////////////////////////////////////////////////
	// ***************************************************************************
	[SerializeField]
	private TextMeshProUGUI guildRank;
	[SerializeField]
	private TextMeshProUGUI guildName;
	[SerializeField]
	private Image guildIcon;
	[SerializeField]
	private TextMeshProUGUI playerName;
	[SerializeField]
	private TextMeshProUGUI playerLevel;
	[SerializeField]
	private Image playerRank;
	[SerializeField]
	private TextMeshProUGUI winCount;
	[SerializeField]
	private TextMeshProUGUI perfectCount;
	[SerializeField]
	private TextMeshProUGUI topMove;
	[SerializeField]
	private TextMeshProUGUI topBrawler;
	[SerializeField]
	private TextMeshProUGUI moveCount;
	[SerializeField]
	private TextMeshProUGUI topRank;
	[SerializeField]
	private TextMeshProUGUI tournWins;
	[SerializeField]
	private TextMeshProUGUI tournMoves;
	[SerializeField]
	private GameObject move1;
	[SerializeField]
	private GameObject move2;
	[SerializeField]
	private GameObject move3;
	[SerializeField]
	private GameObject move4;
	[SerializeField]
	private GameObject move5;
	[SerializeField]
	private GameObject move6;
	[SerializeField]
	private GameObject move7;
	[SerializeField]
	private GameObject move8;

	// ***************************************************************************
	// CONTRUCTOR /////////////////////////////////////////////////////////////////
	// ***************************************************************************
	public override void Activate()
	{

	}

	// ***************************************************************************
	// PUBLIC EVENTS //////////////////////////////////////////////////////////////
	// ***************************************************************************
	public override void Deactivate()
	{
	}

	// ***************************************************************************
	// PUBLIC INITIALISATION METHODS //////////////////////////////////////////////
	// ***************************************************************************
	public override void Initialise()
	{
	}

	// ***************************************************************************
	// POPULATION /////////////////////////////////////////////////////////////////
	// ***************************************************************************
	public override void Populate(Data data)
	{


		// Populate does not store its argument itself, so SetUserData receives nothing from the
		// Data passed in.
		SetUserData();
	}



	////********************
	/// 	SET USER INFO 
	////********************
	public void SetUserData()
	{
	}

	// ***************************************************************************
	// FACTORY ////////////////////////////////////////////////////////////////////
	// ***************************************************************************
	public new class Factory : GameObjectFactory<UserInfoCardView>, IPopupViewFactory<Data>
	{
		/// <summary>
		/// Resolved by the "PopupLayer" id, the same binding id TrainingView injects for its parent
		/// container.
		/// </summary>
		[Inject("PopupLayer")]
		IViewContainer popupLayerContainer;

		public void Create(Data data)
		{
			// The base factory's parameterless Create builds the instance; this overload adds
			// population and display.
			var view = Create();
			view.Populate(data);
			// Called after Populate so the container activates a view that already has its data.
			popupLayerContainer.SetActiveView(view);
		}
	}

	// ***************************************************************************
	// DATA STRUCTURE /////////////////////////////////////////////////////////////
	// ***************************************************************************
	public class Data
	{
		/// <summary>
		/// Accepts any object, including null, with no type check; code reading InfoCardData must
		/// cast it.
		/// </summary>
		public Data(object data)
		{
			InfoCardData = data;
		}
		
		/// <summary>
		/// The private setter means the constructor is the only place this value is set.
		/// </summary>
		public object InfoCardData { get; private set; }
	}
}

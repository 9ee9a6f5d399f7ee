using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// One guild chat line: how long ago, who (name and rank icon) and the text. A fresh line can
	/// flash its highlight once.
	/// </summary>
	public class GuildChatMessageView : MonoBehaviour
	{
		[SerializeField]
		private TextMeshProUGUI textSince;
		[SerializeField]
		private TextMeshProUGUI textName;
		[SerializeField]
		private Image rankIcon;
		[SerializeField]
		private TextMeshProUGUI textMessage;
		[SerializeField]
		private Image flashImage;

		public void Init(string sinceText, string userName, int fighterRank, string message)
		{
			textSince.text = sinceText;
			textName.text = userName;
			GuildPanelView.SetRankIcon(fighterRank, rankIcon);
			textMessage.text = message;
		}

		/// <summary>
		/// Shows the highlight at full strength and fades it out over a second.
		/// </summary>
		public void Flash()
		{
			Color color = flashImage.color;
			color.a = 1f;
			flashImage.color = color;
			color.a = 0f;
			Go.to(flashImage, 1f, new GoTweenConfig().colorProp("color", color).setEaseType(GoEaseType.QuadOut));
		}
	}
}

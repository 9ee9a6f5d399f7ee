/*
 * Runs the guild search screen: a list of guild entries, a search field and a no-results panel.
 * Init clears the old entries and creates one GuildEntry prefab from Resources for each guild.
 * Each entry's OnSelect is passed on as OnSelectGuild. Searches go out through OnSearch, and the
 * no-results panel is hidden on every Init and shown only through ShowNoResultObject.
 */
using System.Collections.Generic;
using Pellabex.Quaneno.Net;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
	public class GuildExplorerView : MonoBehaviour
	{
		[SerializeField]
		private Button searchButton;
		[SerializeField]
		private GameObject noResultsGroup;
		[SerializeField]
		private TextMeshProUGUI noResultText;
		[SerializeField]
		private TMP_InputField searchInputField;
		[SerializeField]
		private RectTransform guildContainer;
		[SerializeField]
		private TextMeshProUGUI searchInputFieldPlaceholderLabel;
		[SerializeField]
		private TextMeshProUGUI textNoResultButtonLabel;

		/// <summary>
		/// Holds every live entry so Enable and Disable reach them, and ClearEntries can unhook and
		/// destroy them.
		/// </summary>
		private List<GuildEntryView> guildEntries = new List<GuildEntryView>();

		public delegate void OnSearchEventHandler(string query);
		public delegate void OnSelectGuildEventHandler(int guildId);

		public event OnSearchEventHandler OnSearch;
		public event OnSelectGuildEventHandler OnSelectGuild;

		public void Init(GuildData[] guilds, bool userHasGuild)
		{
			HideNoResultObject();

			ClearEntries();

			// A null or empty array leaves the list empty without showing the no-results panel.
			if (guilds != null && guilds.Length > 0)
			{
				foreach (var guild in guilds)
				{
					GameObject guildEntryGO = Instantiate(Resources.Load<GameObject>("Prefabs/Guilds/GuildEntry"));
					var guildEntryView = guildEntryGO.GetComponent<GuildEntryView>();
					guildEntryView.Init(guild);
					guildEntries.Add(guildEntryView);
					guildEntryView.OnSelect += GuildEntryOnSelect;
					// Passing false keeps the prefab's local layout values instead of its world
					// position.
					guildEntryGO.transform.SetParent(guildContainer, false);
				}
			}

			searchInputFieldPlaceholderLabel.SetLocale("guild_explorer_search_input_placeholder");
			textNoResultButtonLabel.SetLocale("guild_explorer_no_results");
			noResultText.SetLocale("guild_no_results_explanation");
		}

		public void Disable()
		{
			searchButton.interactable = false;
			searchInputField.interactable = false;

			foreach (var guildEntry in guildEntries)
			{
				guildEntry.Disable();
			}
		}

		public void Enable()
		{
			searchButton.interactable = true;
			searchInputField.interactable = true;

			foreach (var guildEntry in guildEntries)
			{
				guildEntry.Enable();
			}
		}

		public void Show()
		{
			gameObject.SetActive(true);
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}

		public void OnSearchButtonClick()
		{
			// The field is cleared only when a listener took the query; with no subscriber the
			// typed text stays.
			if (OnSearch != null)
			{
				OnSearch(searchInputField.text);
				searchInputField.text = string.Empty;
			}
		}

		private void GuildEntryOnSelect(int guildId)
		{
			if (OnSelectGuild != null)
			{
				OnSelectGuild(guildId);
			}
		}

		private void ClearEntries()
		{
			if (guildEntries.Count > 0)
			{
				// Each entry is unhooked before being destroyed, so a late select from it reaches
				// nothing here.
				foreach (var guildEntry in guildEntries)
				{
					guildEntry.OnSelect -= GuildEntryOnSelect;
					Destroy(guildEntry.gameObject);
				}
				guildEntries.Clear();
			}
		}

		public void HideNoResultObject()
		{
			noResultsGroup.SetActive(false);
		}

		public void ShowNoResultObject()
		{
			noResultsGroup.SetActive(true);
		}

		public void OnDestroy()
		{
			// Unhooks and destroys the entries along with the screen.
			ClearEntries();
		}
	}
}

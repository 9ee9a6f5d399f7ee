using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.UI
{
	/// <summary>
	/// Layout group of a scroll list that keeps only enough entries for the visible part of a long
	/// data list: entries leaving the view go back to a pool and are populated again for the data
	/// coming into view. Entries are placed one after another along the axis, entryMax apart.
	/// </summary>
	public abstract class HorizontalOrVerticalPooledLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		[SerializeField]
		protected ScrollRect scrollRect;

		[SerializeField]
		private PooledLayoutEntry entryPrefab;

		protected Stack<PooledLayoutEntry> pool = new Stack<PooledLayoutEntry>();
		protected int poolCount;
		protected float entryDim;
		protected float entryMax;
		protected int newLowerVisibleIndex = -1;
		protected int newUpperVisibleIndex = -1;

		private readonly Dictionary<int, PooledLayoutEntry> activeEntries = new Dictionary<int, PooledLayoutEntry>();

		protected IList DataList { get; private set; } = new List<object>();

		protected abstract void CalculatePoolCount();

		protected abstract void CalculateDims();

		protected abstract void CalculateIndices();

		protected abstract void UpdateChildrenPositions();

		public void SetEntryData(List<object> data)
		{
			ClearEntries();
			DataList = data;

			if (pool.Count == 0)
			{
				pool.Push(CreateEntry());
			}
			// Layout sizes count only active elements, so the entry is measured while shown.
			pool.Peek().gameObject.SetActive(true);
			CalculateDims();
			pool.Peek().gameObject.SetActive(false);
			CalculatePoolCount();
			while (pool.Count < poolCount)
			{
				pool.Push(CreateEntry());
			}

			scrollRect.onValueChanged.RemoveListener(OnScroll);
			scrollRect.onValueChanged.AddListener(OnScroll);

			UpdateVisibleEntries();
		}

		/// <summary>
		/// Returns every entry to the pool and empties the data list.
		/// </summary>
		public void ClearEntries()
		{
			foreach (PooledLayoutEntry entry in activeEntries.Values)
			{
				ReturnEntry(entry);
			}
			activeEntries.Clear();
			DataList = new List<object>();
		}

		/// <summary>
		/// Populates the visible entries again from their data.
		/// </summary>
		public void RefreshEntries()
		{
			foreach (KeyValuePair<int, PooledLayoutEntry> entry in activeEntries)
			{
				entry.Value.Populate(DataList[entry.Key]);
			}
		}

		protected void UpdateVisibleEntries()
		{
			CalculateIndices();

			var outOfView = new List<int>();
			foreach (int index in activeEntries.Keys)
			{
				if (index < newLowerVisibleIndex || index > newUpperVisibleIndex)
				{
					outOfView.Add(index);
				}
			}
			foreach (int index in outOfView)
			{
				ReturnEntry(activeEntries[index]);
				activeEntries.Remove(index);
			}

			for (int index = newLowerVisibleIndex; index >= 0 && index <= newUpperVisibleIndex; index++)
			{
				if (!activeEntries.ContainsKey(index))
				{
					PooledLayoutEntry entry = pool.Count > 0 ? pool.Pop() : CreateEntry();
					entry.gameObject.SetActive(true);
					entry.Populate(DataList[index]);
					activeEntries.Add(index, entry);
				}
			}

			UpdateChildrenPositions();
		}

		/// <summary>
		/// Places each visible entry at its data index along the axis (0 horizontal, rightwards;
		/// 1 vertical, downwards) and sizes the content to hold the whole list.
		/// </summary>
		protected void UpdateChildrenPositions(int axis)
		{
			foreach (KeyValuePair<int, PooledLayoutEntry> entry in activeEntries)
			{
				RectTransform entryTransform = entry.Value.transform as RectTransform;
				Vector2 position = entryTransform.anchoredPosition;
				if (axis == 0)
				{
					position.x = entry.Key * entryMax;
				}
				else
				{
					position.y = -entry.Key * entryMax;
				}
				entryTransform.anchoredPosition = position;
			}

			Vector2 size = scrollRect.content.sizeDelta;
			float length = Mathf.Max(0f, DataList.Count * entryMax - spacing);
			if (axis == 0)
			{
				size.x = length;
			}
			else
			{
				size.y = length;
			}
			scrollRect.content.sizeDelta = size;
		}

		private void OnScroll(Vector2 position)
		{
			UpdateVisibleEntries();
		}

		private PooledLayoutEntry CreateEntry()
		{
			PooledLayoutEntry entry = Instantiate(entryPrefab);
			entry.transform.SetParent(transform, false);
			entry.gameObject.SetActive(false);
			return entry;
		}

		private void ReturnEntry(PooledLayoutEntry entry)
		{
			entry.gameObject.SetActive(false);
			pool.Push(entry);
		}
	}
}

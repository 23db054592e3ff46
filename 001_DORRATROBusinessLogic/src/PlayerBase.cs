/*
 * Holds a player's saved state: a string-keyed dictionary of progress flags, an inventory list of
 * item names, and the currently held item. Version goes up whenever the dictionary reports a
 * change and again on Clear. ItemAdded and ItemRemoved let other code follow inventory changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ElmeTro.UI;
using ElmeTro.Utility;

namespace DORRATRO.BusinessLogic
{
    public class PlayerBase
	{
		public delegate void ItemAddedDelegate(string item, float x, float y);
		public delegate void ItemRemovedDelegate(string item);

		/// <summary>
		/// Custom data.
		/// </summary>

		private IDictionary<string, object> m_data;

		/// <summary>
		/// List of player's items.
		/// </summary>

		private List<string> m_items;

		/// <summary>
		/// Item held for use; RemoveItem clears it when that item is removed.
		/// </summary>
		private string m_currentItem;

		private int m_version;

		// Events

		public event ItemAddedDelegate ItemAdded;
		public event ItemRemovedDelegate ItemRemoved;

		public PlayerBase()
		{
			m_data = new ObservableDictionary<string, object>();
			((ObservableDictionary<string, object>)m_data).CollectionChanged += PlayerBase_CollectionChanged;
			m_items = new List<string>();
		}

		public List<string> Items
		{
			get
			{
				return m_items;
			}
		}

		public IDictionary<string, object> Data
		{
			get
			{
				return m_data;
			}
		}

		public string CurrentItem
		{
			get
			{
				return m_currentItem;
			}
			set
			{
				m_currentItem = value;
			}
		}

		public int Version
		{
			get
			{
				return m_version;
			}
		}

        /// <summary>
        /// Resets progress but keeps keys starting with volatile_ or system_. They are copied out
        /// first because the dictionary is cleared before they are re-added. ItemRemoved fires for
        /// each item before the list is emptied.
        /// </summary>
        public void Clear()
        {
			List<KeyValuePair<string, object>> kept = new List<KeyValuePair<string, object>>();
			foreach (KeyValuePair<string, object> rec in m_data)
			{
				if (rec.Key.StartsWith("volatile_") || rec.Key.StartsWith("system_"))
				{
					kept.Add(rec);
				}
			}
			m_data.Clear();
			foreach (var rec in kept)
			{
				m_data.Add(rec);
			}
			if (ItemRemoved != null)
			{
				foreach (string item in m_items)
				{
					ItemRemoved(item);
				}
			}
			m_items.Clear();
			++m_version;
        }

		private void PlayerBase_CollectionChanged(object sender, EventArgs e)
		{
			++m_version;
		}

		public void AddItem(string item, float x, float y)
		{
			m_items.Add(item);
			if (ItemAdded != null)
				ItemAdded(item, x, y);
		}

		/// <summary>
		/// Removes the first matching entry, and the event fires only if one existed. The held item
		/// is cleared by name either way.
		/// </summary>
		public void RemoveItem(string item)
		{
			if (m_items.Remove(item) && ItemRemoved != null)
				ItemRemoved(item);
			if (item == m_currentItem)
				m_currentItem = null;
		}
	}
}

using System;

namespace Kick_Events.Shared
{
	/// <summary>
	/// Wraps any item with a selection flag and a text label for display in selectable lists.
	/// </summary>
	public class SelectableListItemModel<T>
	{
		public bool Selected { get; set; }

		public string DisplayName { get; set; }

		public T Data { get; private set; }

		public SelectableListItemModel(T data, string displayedPropertyName)
		{
			Selected = false;
			Data = data;

			// A non-empty name reads that public property by reflection. The property must exist
			// on T and hold a non-null value.
			if (displayedPropertyName != String.Empty)
			{
				this.DisplayName = typeof(T).GetProperty(displayedPropertyName).GetValue(data).ToString();
			}
			else
			{
				// An empty name falls back to the item's own ToString.
				this.DisplayName = data.ToString();
			}
		}
	}
}

/*
 * Wraps a data item with a Selected flag and a DisplayName read from it by reflection, for lists
 * whose items can be picked.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Kick_Events.Shared
{
	public class SelectableListItemModel<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicProperties)] T>
	{
		public bool Selected { get; set; }

		public string DisplayName { get; set; }

		public T Data { get; set; }
		public List<string> DisplayValues { get; set; } = new List<string>();

		/// <summary>
		/// A null property name picks the first public property whose upper-cased name contains
		/// NAME (Name, UserName), falling back to ToString(). A given name reads that property
		/// through T. An empty name uses ToString().
		/// </summary>
		public SelectableListItemModel(T data, string displayedPropertyName = null)
		{
			Selected = false;
			Data = data;

			if (displayedPropertyName == null)
			{
				var prop = data.GetType().GetProperties().FirstOrDefault(prop => prop.Name.ToUpper().Contains("NAME"));
				if (prop != null)
					DisplayName = prop.GetValue(data)?.ToString();
				else
					DisplayName = data.ToString();
			}
			else if (displayedPropertyName != String.Empty)
			{
				this.DisplayName = typeof(T).GetProperty(displayedPropertyName).GetValue(data).ToString();
			}
			else
			{
				this.DisplayName = data.ToString();
			}
		}
	}
}

using System.Diagnostics.CodeAnalysis;

namespace Kick_Events.Shared;

public class SelectableListItemModel<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicProperties)] T>
{
	public T Data { get; set; }
	public string DisplayName { get; set; }
	public List<string> DisplayValues { get; set; } = new List<string>();
	public bool Selected { get; set; } = false;
	public SelectableListItemModel(T data, string displayValue= null)
	{
		Data = data;

		// A label equal to the data's own ToString text is ignored in favour of a name-like
		// property.
		if (!string.IsNullOrWhiteSpace(displayValue) && displayValue != data.ToString())
		{
			DisplayName = displayValue;
		}
		else
		{
			// The first public property whose name contains "name" in any casing is used, such as
			// FirstName or Username.
			var prop = data.GetType().GetProperties().FirstOrDefault(prop => prop.Name.ToUpper().Contains("NAME"));
			if (prop != null)
				DisplayName = prop.GetValue(data)?.ToString();
			else
				DisplayName = data.ToString();
		}
	}
}

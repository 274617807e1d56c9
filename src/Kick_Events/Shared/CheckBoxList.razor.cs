/*
 * Keeps checkbox items from SourceList, refilters the displayed subset through SearchFunc whenever
 * the search text changes, and returns the data of checked items that remain displayed.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.AspNetCore.Components;

namespace Kick_Events.Shared;

public partial class CheckBoxList<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicProperties)] T> : ComponentBase
{
	[Parameter]
	public bool AllowSearch { get; set; }

	[Parameter]
	public string DisplayPropertyName { get; set; }

	[Parameter]
	public List<SelectableListItemModel<T>> SourceList { get; set; }
	[Parameter]
	public Func<T, string, bool> SearchFunc { get; set; }

	private string _searchString = string.Empty;
	
	public string SearchString
	{
		get { return _searchString; }
		set
		{
			// Unchanged text skips refiltering.
			if (value == _searchString)
				return;
			_searchString = value;
			Search();
		}
	}

	protected ICollection<SelectableListItemModel<T>> items;
	protected ICollection<SelectableListItemModel<T>> displayedItems;
    protected override Task OnParametersSetAsync()
    {
		if (SourceList != null)
		{
			// A null SourceList keeps the previous lists.
			items = SourceList;
			displayedItems = SourceList;
	}
		return base.OnParametersSetAsync();
    }

    protected async Task Search()
	{
		// Blank or whitespace text restores every item.
		if (!string.IsNullOrWhiteSpace(SearchString))
		{
			displayedItems = items.Where(p => SearchFunc(p.Data,SearchString)).ToList();
			StateHasChanged();
		}
		else
		{
			displayedItems = items.ToList();
		}
	}

	public List<T> SelectedItems
	{
		get 
		{
			if (displayedItems != null)
			{
				// A checked item hidden by the current search is left out.
				return displayedItems.Where(i => i.Selected).Select(i => i.Data).ToList();
		}
			// Null until a non-null SourceList has arrived.
			return null;
		}
	}
}

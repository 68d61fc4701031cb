using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// The search panel: the search field, whose every change searches, a tab bar of the provider's
	/// tabs, the list, and a back control that, as the back key, goes to the tab the list came
	/// from, and closes the panel at a top tab.
	/// </summary>
	public class SearchPanel : Panel
	{
		[SerializeField] SearchView _list;
		[SerializeField] TabControl _tabs;
		[SerializeField] CheckBox _tabPrefab;
		[SerializeField] EditText _editField;
		[SerializeField] Button _backButton;

		/// <summary>
		/// Shows the provider's first tab and makes a tab button for each of its tabs.
		/// </summary>
		public SearchProvider Provider
		{
			set
			{
				_list.Provider = value;
				for (int i = 0; i < value.Tabs.Count; i++)
				{
					SearchTab tab = value.Tabs[i];
					CheckBox element = Instantiate(_tabPrefab);
					element.name = tab.Title;
					element.transform.SetParent(_tabs.transform, false);
					element.BorderMin.x = i * element.DesignSize.x;
					element.GetChild<SpriteText>("Title").Text = Localization.Localize(tab.Title);
					_tabs.AddElement(element, i == 0);
					element.OnButtonClick += b => _list.ShowTab(tab);
				}
				_editField.OnTextChanged += (who, text) => _list.Search(text);
				_backButton.OnButtonClick += b => OnBackButtonPressed();
				UIUtils.ChangeStyleRecursively(transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
			}
		}

		public override void OnBackButtonPressed()
		{
			if (!_list.Back())
			{
				Close();
			}
		}
	}
}

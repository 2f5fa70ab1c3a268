/*
 * Groups SRDebugger options into collapsible categories. InitCategory registers a
 * DynamicOptionContainer that holds only a Show entry. AddOptionField and AddOptionMethod collect
 * definitions in the category's list. Show swaps itself for Hide and adds those definitions to the
 * container, and Hide reverses this. A category must be initialized before options are added,
 * because unknown names are silently ignored.
 */
using System;
using System.Collections.Generic;
using SRDebugger;

namespace ALVETRO
{
	public static class DebugOptions
	{
		static readonly Dictionary<string, DebugCategory> _categories = new Dictionary<string, DebugCategory>(16);


		public static void InitCategory(string categoryName)
		{
			DebugCategory debugCategory = new DebugCategory
			{
				Options = new List<OptionDefinition>(8),
				Container = new DynamicOptionContainer(),
				ShowOption = OptionDefinition.FromMethod("Show", ()=>ShowOptions(categoryName), categoryName, 0),
				HideOption = OptionDefinition.FromMethod("Hide", ()=>HideOptions(categoryName), categoryName, 0),
			};

			SRDebug.Instance.AddOptionContainer(debugCategory.Container);
			debugCategory.Container.AddOption(debugCategory.ShowOption);
			// Add throws ArgumentException for a name already present, so each name can be
			// initialized once until DeinitCategory removes it.
			_categories.Add(categoryName, debugCategory);
		}

		public static void DeinitCategory(string categoryName)
		{
			if (!_categories.ContainsKey(categoryName))
				return;

			DebugCategory debugCategory = _categories[categoryName];
			// The entry leaves the dictionary even when SRDebug.Instance is null and the container
			// cannot be unregistered.
			SRDebug.Instance?.RemoveOptionContainer(debugCategory.Container);
			_categories.Remove(categoryName);
		}

		static void ShowOptions(string categoryName)
		{
			if (!_categories.ContainsKey(categoryName))
				return;

			DebugCategory debugCategory = _categories[categoryName];

			debugCategory.Container.RemoveOption(debugCategory.ShowOption);
			debugCategory.Container.AddOption(debugCategory.HideOption);

			// Options added while the category is shown reach the container only on the next Hide
			// and Show.
			foreach (OptionDefinition optionDefinition in debugCategory.Options)
				debugCategory.Container.AddOption(optionDefinition);
		}

		static void HideOptions(string categoryName)
		{
			if (!_categories.ContainsKey(categoryName))
				return;

			DebugCategory debugCategory = _categories[categoryName];

			debugCategory.Container.RemoveOption(debugCategory.HideOption);
			debugCategory.Container.AddOption(debugCategory.ShowOption);

			foreach (OptionDefinition optionDefinition in debugCategory.Options)
				debugCategory.Container.RemoveOption(optionDefinition);
		}

		public static void AddOptionField<T>(string categoryName, string name, Func<T> getter, Action<T> setter = null, int sortPriority = 0)
		{
			if (!_categories.ContainsKey(categoryName))
				return;

			_categories[categoryName].Options.Add(OptionDefinition.Create(name, getter, setter, categoryName, sortPriority));
		}

		public static void AddOptionMethod(string categoryName, string name, Action callback, int sortPriority = 0)
		{
			if (!_categories.ContainsKey(categoryName))
				return;

			_categories[categoryName].Options.Add(OptionDefinition.FromMethod(name, callback, categoryName, sortPriority));
		}


		/// <summary>
		/// Per-category state: the full option list plus the Show and Hide entries, only one of
		/// which sits in the container at a time.
		/// </summary>
		class DebugCategory
		{
			public List<OptionDefinition> Options;
			public DynamicOptionContainer Container;
			public OptionDefinition ShowOption;
			public OptionDefinition HideOption;
		}
	}
}

/*
 * Backs one workspace group in the navigation menu. The group keeps every supported child item in
 * a private list and shows them by copying that list into itself when expanded and clearing itself
 * when collapsed, so the collection's own items are what is displayed. The workspace model comes
 * from a feature flag. Toggle and tap commands log a UI activity, then either ask the drawer to
 * refresh its colors or navigate to the cover page or the first child list.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;
using Prism.Events;
using VelbeRa.Controls.Mvvm.Collections;
using VelbeRa.Controls.Mvvm.Commands;
using VelbeRa.Fennofen.Core.Analytics.Utils;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Dto.Features;
using VelbeRa.Fennofen.Forms.Common;
using VelbeRa.Fennofen.Forms.Events;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.Pages.ListPage;
using VelbeRa.Fennofen.Forms.UI.Pages.WorkspaceCover;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Navigator
{
	public class NavigationMenuGroupCollection :
		ObservableRangeCollection<IBaseNavigationMenuListItemViewModel>
	{
		/// <summary>
		/// Holds all supported children whether or not the group is expanded; only its contents
		/// ever get added to this collection.
		/// </summary>
		private readonly ObservableRangeCollection<IBaseNavigationMenuListItemViewModel> _children;
		private readonly IEventAggregator _eventAggregator;
		private readonly IFeatureChecker _featureChecker;

		private bool _isExpanded;
		private Color _cellBackgroundColor = Color.White;

		public NavigationMenuGroupCollection(
			IEventAggregator eventAggregator,
			IFeatureChecker featureChecker,
			NavigationMenuGroup dto,
			bool isExpanded = false)
		{

			_eventAggregator = eventAggregator;
			// Must be set before the next line, because IsWorkspaceCoverPageEnabled reads
			// _featureChecker.
			_featureChecker = featureChecker;
			// With the cover page flag off, the workspace carries only the group's label.
			Workspace = IsWorkspaceCoverPageEnabled ? dto.Workspace.ToWorkspaceModel() : new WorkspaceModel { Label = dto.Label };
			_isExpanded = isExpanded;
			_children =
				new ObservableRangeCollection<IBaseNavigationMenuListItemViewModel>(
					dto.Children
						.Where(NavigationMenuListItemViewModelFactory.IsSupported)
						.Select(NavigationMenuListItemViewModelFactory.Resolve));

			if (isExpanded)
			{
				// Adds the children directly rather than through the IsExpanded setter, so no
				// property-changed events are raised during construction.
				this.AddRange(_children, System.Collections.Specialized.NotifyCollectionChangedAction.Add);
			}

			ToggleChildrenVisibilityCommand = new MvvmCommand(ToggleChildrenVisibility);
			WorkspaceNameTappedCommand = new SingleClickCommand(WorkspaceNameTapped);
		}

		public ObservableRangeCollection<IBaseNavigationMenuListItemViewModel> Children => _children;

		public bool HasChildren => _children.Count > 0;

		public string AutomationId => "AutomationId_WorkSpace_Navigator_" + Workspace?.Label;

		public string AutomationIdIcon => "AutomationId_WorkSpace_Icon_" + Workspace?.Label;

		public Color CellBackgroundColor
		{
			get => _cellBackgroundColor;
			set
			{
				_cellBackgroundColor = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(CellBackgroundColor)));
			}
		}

		public string ExpansionIconString =>
			!IsExpanded ? VelberaFontGlyphs.ItemCollapsedIcon : VelberaFontGlyphs.ItemExpandedIcon;

		public bool IsWorkspaceCoverPageEnabled =>
			_featureChecker.IsEnabled(Features.WorkspaceCoverPage);

		public bool IsWorkspaceCoverPagePrivilegesEnabled =>
			_featureChecker.IsEnabled(Features.MobileCoverPagesPrivilegesV1);

		/// <summary>
		/// With the cover page flag on and the privileges flag off, this is true whatever
		/// IsCoverPageVisible says; with both flags on, it follows IsCoverPageVisible; with the
		/// cover flag off it is false.
		/// </summary>
		public bool ShouldNavigateToWorkspaceCoverPage =>
			IsWorkspaceCoverPageEnabled && (Workspace.IsCoverPageVisible || !IsWorkspaceCoverPagePrivilegesEnabled);

		public WorkspaceModel Workspace { get; }

		public bool IsExpanded
		{
			get => _isExpanded;
			set
			{
				// Returning on an unchanged value keeps an already expanded group from receiving
				// the children a second time.
				if (_isExpanded == value)
				{
					return;
				}

				_isExpanded = value;

				if (_isExpanded)
				{
					// UWP replaces the contents while other platforms append; since a collapsed
					// group is empty, both leave exactly the children in the collection.
					if (Device.RuntimePlatform == "UWP")
					{
						ReplaceRange(_children);
					}
					else
					{
						this.AddRange(_children, System.Collections.Specialized.NotifyCollectionChangedAction.Add);
					}
				}
				else
				{
					this.Clear();
				}

				OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsExpanded)));
				// The icon is derived from IsExpanded, so it must be announced too.
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(ExpansionIconString)));
			}
		}

		public ICommand ToggleChildrenVisibilityCommand { get; }

		public ICommand WorkspaceNameTappedCommand { get; }

		public bool SetExpanded()
		{
			// A group with no child showing the selected list collapses, so calling this on every
			// group leaves only the owning group open.
			var hasSelectedList = _children.Any(l => l.ListId == PersistentAppContext.SelectedListId);
			IsExpanded = hasSelectedList;
			return hasSelectedList;
		}

		private void ToggleChildrenVisibility()
		{
			IsExpanded = !IsExpanded;
			var status = IsExpanded ? "expanded" : "collapsed";
			var properties = OpenTelemetryUtils.GetLogProperties("Navigation Menu", "User has " + status + " workspace '" + Workspace.Label + "'.");
			using (var activity = OpenTelemetryUtils.FennofenActivitySource.StartActivity("User interacted with UI.", ActivityKind.Internal, parentContext: default, properties))
			{
				_eventAggregator.GetEvent<UpdateNavigationDrawerColorsEvent>().Publish();
			}
		}

		private void WorkspaceNameTapped()
		{
			var properties = OpenTelemetryUtils.GetLogProperties("Navigation Menu", "User has tapped on workspace '" + Workspace.Label + "'.");
			using (var activity = OpenTelemetryUtils.FennofenActivitySource.StartActivity("User interacted with UI.", ActivityKind.Internal, parentContext: default, properties))
			{
				if (ShouldNavigateToWorkspaceCoverPage)
				{
					_eventAggregator.NavigateTo<WorkspaceCoverPageViewModel>(Workspace);
				}
				else if (_children.Any())
				{
					// Without a cover page, a tap opens the first child's list; a group with no
					// children does nothing.
					_eventAggregator.NavigateTo<ListPageViewModel>(_children.First().ListId);
				}
			}
		}
	}
}

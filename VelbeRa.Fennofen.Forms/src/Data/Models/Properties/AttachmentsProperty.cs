/*
 * Field model for attachments that keeps the attachment list itself in an
 * AttachmentFieldViewModel's MediaStore rather than in the base value. It also tracks two id
 * collections: the inherited SelectedValueIds, which are matched against attachment server ids,
 * and a private set of local ids, which are matched against attachment Ids. All constructors go
 * through ConstructProperties, which makes sure SelectedValueIds is not null and builds the view
 * model. ParseDtoValue only rebuilds the local id set, and ToItemPropertyModel writes the view
 * model's attachment ids back out. The page lifecycle calls are forwarded to the view model, which
 * is destroyed when the field disappears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Prism.Navigation;
using VelbeRa.Fennofen.Core.DI;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.Services;
using VelbeRa.Fennofen.Core.Services.AttachmentService;
using VelbeRa.Fennofen.Core.Services.Database;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Core.Services.LocationService;
using VelbeRa.Fennofen.Core.Synchronization.JobManager;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Dto.Features;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.ViewModels;

namespace VelbeRa.Fennofen.Forms.Data.Models.Properties
{
	public class AttachmentsProperty : Property<IList<Attachment>>
	{
		/// <summary>
		/// The same separator splits string values in ParseDtoValue and joins ids in
		/// ToItemPropertyModel.
		/// </summary>
		private const string LocalIdsSeparator = ",";

		public bool IsMultiAttachmentsProperty { get; private set; }

		public AttachmentFieldViewModel ViewModel { get; set; }

		/// <summary>
		/// Filled by ParseDtoValue and AddLocalAttachmentId; being a set, adding an id twice keeps
		/// one copy.
		/// </summary>
		private HashSet<int> LocalAttachmentIdList { get; set; } = new HashSet<int>();

		/// <summary>
		/// Local ids not also selected. For example, local {3,7} and selected [7] give {3}. A null
		/// selection counts as empty.
		/// </summary>
		public HashSet<int> GetLocalOnlyAttachmentIds()
		{
			return LocalAttachmentIdList.Except(SelectedValueIds ?? new List<int>()).ToHashSet();
		}

		/// <summary>
		/// A null list or an id that is already present leaves the selection unchanged, so ids stay
		/// unique.
		/// </summary>
		public void AddSelectedValue(int id)
		{
			if (SelectedValueIds == null || SelectedValueIds.Contains(id))
			{
				return;
			}

			SelectedValueIds.Add(id);
		}

		/// <summary>
		/// Ids of zero or below are rejected with false; otherwise the result is true only if the
		/// id was present and removed.
		/// </summary>
		public bool RemoveSelectedValue(int id)
		{
			if (id <= 0)
			{
				return false;
			}

			return SelectedValueIds?.Remove(id) ?? false;
		}

		public bool RemoveLocalAttachmentId(int idToRemove)
		{
			if (idToRemove <= 0)
			{
				return false;
			}

			return LocalAttachmentIdList?.Remove(idToRemove) ?? false;
		}

		public void AddLocalAttachmentId(int localAttachmentId)
		{
			LocalAttachmentIdList.Add(localAttachmentId);
		}

		/// <summary>
		/// First drops local ids whose attachment's ServerId is already selected, then drops local
		/// ids that match neither an Id nor a ServerId in the list. For example, local {1,2,9},
		/// attachments [Id 1/ServerId 50, Id 2/ServerId 0] and selected [50]: pass one removes 1,
		/// and pass two removes 9, leaving {2}.
		/// </summary>
		public void RemoveDuplicateLocalAttachmentIds(List<Attachment> attachments)
		{
			if (LocalAttachmentIdList.IsNullOrEmpty())
			{
				return;
			}

			attachments.ForEach(att =>
			{
				if (LocalAttachmentIdList.Contains(att.Id) && SelectedValueIds.Contains((int)att.ServerId))
				{
					RemoveLocalAttachmentId(att.Id);
				}
			});

			// ToList snapshots the set before the loop below, so removing ids from the set does
			// not disturb the enumeration.
			var idsToRemove = LocalAttachmentIdList.Except(attachments.Select(att => att.Id))
				.ToList()
				.Except(attachments.Select(att => (int)att.ServerId));

			foreach (var id in idsToRemove)
			{
				RemoveLocalAttachmentId(id);
			}
		}

		/// <summary>
		/// Stand-alone attachments field with no item yet (ItemId 0) and the localized label; it is
		/// always multi-attachment.
		/// </summary>
		public AttachmentsProperty(string propertyId, NavigationViewModel caller, INavigationService navigationService) : base(propertyId, null, "")
		{
			ItemId = 0;
			Label = LocalizationResources.AppResources.ATTACHMENTS;
			ConstructProperties(true, navigationService, caller.DialogService, caller.Analytics);
		}

		public AttachmentsProperty(ItemProperty property, bool isMultiAttachmentsProperty, bool showOnCni, INavigationService navigationService, IDialogService dialogService, IAnalytics analytics) : base(property)
		{
			ConstructProperties(isMultiAttachmentsProperty, navigationService, dialogService, analytics);
			ShowOnCreate = showOnCni;
		}

		public AttachmentsProperty(ScriptParameterDTO parameter, bool isMultiAttachmentsProperty, INavigationService navigationService, IDialogService dialogService, IAnalytics analytics) : base(parameter)
		{
			ConstructProperties(isMultiAttachmentsProperty, navigationService, dialogService, analytics);
		}

		/// <summary>
		/// An existing SelectedValueIds list is kept and only null is replaced. The view model is
		/// created last, after the multi flag is set.
		/// </summary>
		void ConstructProperties(bool isMultiAttachmentsProperty, INavigationService navigationService, IDialogService dialogService, IAnalytics analytics)
		{
			IsMultiAttachmentsProperty = isMultiAttachmentsProperty;
			SelectedValueIds = SelectedValueIds ?? new List<int>();

			//Setup view model
			ViewModel = CreateAttachmentFieldViewModel(navigationService, dialogService, analytics, this);
		}

		/// <summary>
		/// The property passes itself in so the view model can reach back to its ids. All other
		/// services come from the app container.
		/// </summary>
		private static AttachmentFieldViewModel CreateAttachmentFieldViewModel(
			INavigationService navigationService, IDialogService dialogService, IAnalytics analytics, AttachmentsProperty attachmentsProperty)
		{
			return new AttachmentFieldViewModel(
				AppContainer.Container.Resolve<IImageService>(),
				AppContainer.Container.Resolve<IAttachmentService>(),
				navigationService,
				dialogService,
				analytics,
				AppContainer.Container.Resolve<ILocationService>(),
				AppContainer.Container.Resolve<IDatabaseService>(),
				AppContainer.Container.Resolve<IFeatureChecker>(),
				attachmentsProperty,
				AppContainer.Container.Resolve<IItemService>(),
				AppContainer.Container.Resolve<IJobManager>(),
				AppContainer.Container.Resolve<IFennofenScheduler>(),
				AppContainer.Container.Resolve<ErrorCatcher>()
			);
		}

		public override void OnAppearing()
		{
			ViewModel?.OnAppearing();
			base.OnAppearing();
		}

		/// <summary>
		/// The view model is told it is disappearing before it is destroyed.
		/// </summary>
		public override void OnDisappearing()
		{
			ViewModel?.OnDisappearing();
			ViewModel?.Destroy();
			base.OnDisappearing();
		}

		/// <summary>
		/// The getter returns null when there is no view model. The setter does nothing in that
		/// case; otherwise it replaces MediaStore with an observable copy and raises both change
		/// notifications.
		/// </summary>
		public sealed override IList<Attachment> TypedValue
		{
			get => GetImages();
			set
			{
				if (ViewModel != null)
				{
					ViewModel.MediaStore = value.ToObservableCollection();
					OnValueChanged();

					NotifyValueChanged();
				}
			}
		}

		/// <summary>
		/// Property uses ViewModel images
		/// </summary>
		private IList<Attachment> GetImages()
		{
			return ViewModel?.MediaStore;
		}

		public bool ViewModelIsLocked
		{
			get => ViewModel.IsLocked;
			set => ViewModel.IsLocked = value;
		}

		public override bool IsAttachment => true;
		public override IList<Attachment> DisplayTypedValue { get; set; }

		/// <summary>
		/// IsReadOnly defaults to true without a view model. Value joins only positive Ids, so
		/// attachments with Ids 4, 0 and 9 give "4,9", and no attachments give an empty string.
		/// </summary>
		public override ItemProperty ToItemPropertyModel()
		{
			var model = base.ToItemPropertyModel();
			
			model.IsReadOnly = ViewModel?.IsReadOnly ?? true;
			model.Value = string.Join(LocalIdsSeparator, TypedValue?.Where(a => a.Id > 0).Select(a => a.Id) ?? Enumerable.Empty<int>());
			
			return model;
		}

		/// <summary>
		/// Looks up the matching property in the item. If there is none, nothing changes. Otherwise
		/// the selection and ItemId are updated at once, and the item is passed to the view model
		/// only after its attachments have finished loading.
		/// </summary>
		public async void UpdatePropertyIds(Item item)
		{
			ItemProperty property = item.Properties.FirstOrDefault(p => p.PropertyId == PropertyId);

			property?.DeserializeObjects();

			if (!(property is null))
			{
				SelectedValueIds = property.SelectedValueIds.ToList();
				ItemId = item.Id;
				await ViewModel.AttachmentsLoadedTask.Task;
				ViewModel.UpdatePropertyIds(item, property);
			}
		}

		/// <summary>
		/// Always returns null because the attachments live in the view model; the only effect is
		/// on the local id set. A null Value leaves that set untouched, and an empty JArray clears
		/// it.
		/// </summary>
		protected override IList<Attachment> ParseDtoValue(ItemProperty itemProperty)
		{
			if (itemProperty.Value is null)
			{
				return null;
			}

			if (itemProperty.Value is JArray jArray && !jArray.HasValues)
			{
				LocalAttachmentIdList.Clear();
			}
			else
			{
				if (itemProperty.Value is JArray value)
				{
					LocalAttachmentIdList = value.ToObject<HashSet<int>>();
				}
				else
				{
					// Other values are split on commas. Unparseable entries become -1 and are
					// dropped, so "5,x,,8" gives {5,8}, while "0" is kept.
					LocalAttachmentIdList = (itemProperty.Value.ToString()
						?.Split(LocalIdsSeparator.ToCharArray(), StringSplitOptions.RemoveEmptyEntries)
						.Select(i => int.TryParse(i, out int intVal) ? intVal : -1)
						.Where(i => i >= 0)
						.ToList()
						?? new List<int>()).ToHashSet();
				}
			}

			return null;
		}
	}
}

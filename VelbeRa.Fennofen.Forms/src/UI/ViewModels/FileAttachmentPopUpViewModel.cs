/*
 * Backs a popup that shows one file attachment and lets the user open or delete it. OnNavigatedTo
 * stores the attachment and optional property from the navigation request, fills the shown path
 * and name and sets whether the delete button is visible, then clears IsBusy. The commands work on
 * that stored attachment, so they depend on navigation having run first. Opening downloads the
 * file when it is missing on disk, checks storage permission, then hands the local path to the
 * attachment helper. A shared cancellation source lets deleting or closing cancel a running
 * download. Closing returns a null result, and deleting returns the removed attachment.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

using LocalizationResources;

using Plugin.Permissions;

using Prism.Navigation;

using VelbeRa.Controls;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Core.Services.AttachmentService;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Forms.Common.PermissionHelper;
using VelbeRa.Fennofen.Forms.Data.Models.Properties;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Utils;
using SingleClickCommandAsync = VelbeRa.Fennofen.Forms.UI.Commands.SingleClickCommandAsync;

namespace VelbeRa.Fennofen.Forms.UI.ViewModels
{
	public class FileAttachmentPopUpViewModel : BasePopupViewModel
	{
		private readonly IItemService _itemService;
		private readonly IAttachmentService _attachmentService;

		private readonly IAttachmentHelper _attachmentHelper;
		/// <summary>
		/// Set only in OnNavigatedTo; both command handlers dereference it without a null check.
		/// </summary>
		private          Attachment        _attachment;

		/// <summary>
		/// Assigned only around the download in OnFileAttachmentOpen and reset to null once that
		/// download completes.
		/// </summary>
		private CancellationTokenSource _cancellationTokenSource;
		private AttachmentsProperty     _property;

		#region PROPERTIES

		private string _attachmentPath;

		public string AttachmentPath
		{
			get => _attachmentPath;
			set => SetProperty(ref _attachmentPath, value);
		}

		private string _attachmentName;

		public string AttachmentName
		{
			get => _attachmentName;
			set => SetProperty(ref _attachmentName, value);
		}

		private bool _deleteButtonIsVisible;

		public bool DeleteButtonIsVisible
		{
			get => _deleteButtonIsVisible;
			set => SetPropertyOnUiThread(ref _deleteButtonIsVisible, value);
		}

		private bool _isFileOpening;

		public bool IsFileOpening
		{
			get => _isFileOpening;
			set => SetProperty(ref _isFileOpening, value);
		}

		#endregion

		#region COMMANDS

		public ICommand DeleteFileAttachmentCommand { get; }
		public ICommand OpenFileAttachmentCommand   { get; }

		#endregion

		#region CONSTRUCTORS

		public FileAttachmentPopUpViewModel(IAttachmentService attachmentService,
											IItemService itemService,
											INavigationService navigationService,
											IDialogService dialogService,
											IAnalytics analytics,
											IAttachmentHelper attachmentHelper,
											ErrorCatcher errorCatcher) :
			base(navigationService, dialogService, analytics, errorCatcher)
		{
			// Stays true until the finalizer of the wrapped work in OnNavigatedTo runs, on success
			// or error.
			IsBusy = true;

			_itemService       = itemService;
			_attachmentHelper  = attachmentHelper;
			_attachmentService = attachmentService;

			DeleteFileAttachmentCommand = new SingleClickCommandAsync(OnAttachmentRemove);
			// The finalizer clears IsFileOpening on every exit, including the early return when
			// storage permission is denied.
			OpenFileAttachmentCommand = new SingleClickCommandAsync(OnFileAttachmentOpen, false,
				onFinalize: () => IsFileOpening = false);
		}

		#endregion

		#region COMMAND Handlers

		private async Task OnAttachmentRemove(object arg)
		{
			// Cancels any download still in progress before the attachment is removed.
			_cancellationTokenSource?.Cancel();
			// Uses the property's id when a property came with the request, otherwise the
			// attachment's own custom field id.
			await _itemService.TriggerDeleteAttachment((int) _attachment.ItemId, _attachment, _property != null ? _property?.PropertyId : _attachment.CustomFieldId);

			SetPopupResult(_attachment, forceClose: true);
		}

		private async Task OnFileAttachmentOpen()
		{
			IsFileOpening = true;

			// A missing file is downloaded first, and the token lets a delete or a close cancel
			// that download.
			if (!File.Exists(_attachment.LocalFilePath))
			{
				_cancellationTokenSource = new CancellationTokenSource();
				await _attachmentService.DownloadAttachment(_attachment, _cancellationTokenSource.Token);
				_cancellationTokenSource = null;
			}

			// Permission is checked only after any download, so a denied check still leaves the
			// downloaded file in place.
			var status = await PermissionHelperWrapper.GetPermissionStatus<StoragePermission>();
			if (!status)
			{
				await DialogService.ShowAlertAsync(AppResources.Attention, AppResources.StoragePermissionRequiredToDownloadFiles, AppResources.OK);
				return;
			}

			var result = await _attachmentHelper.OpenAttachment(_attachment.LocalFilePath);

			if (!result)
			{
				SingleClickCommandAsync.ResetLastClick();
				await DialogService.ShowAlertAsync(AppResources.Attention, AppResources.NoApplicationAvailable, AppResources.OK);
			}
		}

		#endregion

		#region NAVIGATION EVENTS

		public override void OnNavigatedTo(INavigationParameters parameters)
		{
			// Returns early when the parameters are null or hold no request; in that case IsBusy
			// stays true.
			if (!(parameters?.GetData<AttachmentNavigationRequest>() is { } request))
				return;

			_property   = request.Property;
			_attachment = request.Attachment;

			// If the setup throws, the popup navigates back instead of showing partial data.
			ErrorCatcher.Wrap(() =>
				{
					if (_attachment != null)
					{
						Initialize();
						DeleteButtonIsVisible = _attachment.CanDelete;
					}
				},
				onFinalize: () => IsBusy = false,
				onError: async _ => await NavigationService.GoBackAsync());
		}

		public override void OnAppearing()
		{
			base.OnAppearing();

			SingleClickCommandAsync.ResetLastClick();
		}

		#endregion

		#region OVERRIDES 

		private void Initialize()
		{
			// A file present on disk is shown by its local path; otherwise the thumbnail is shown.
			// When there is no display text, the thumbnail path is used as the name.
			if (!string.IsNullOrEmpty(_attachment.LocalFilePath) && File.Exists(_attachment.LocalFilePath))
			{
				AttachmentPath = _attachment.LocalFilePath;
				AttachmentName = _attachment.DisplayText;
			}
			else
			{
				AttachmentPath = _attachment.ThumbnailPath;
				AttachmentName = string.IsNullOrEmpty(_attachment.DisplayText) ? _attachment.ThumbnailPath : _attachment.DisplayText;
			}
		}

		public override void PopupOnClosed(bool withoutSelection = true)
		{
			// Any running download is cancelled, and a null result marks that no attachment was
			// deleted.
			_cancellationTokenSource?.Cancel();
			SetPopupResult<Attachment>(null, forceClose: true);
		}

		#endregion
	}
}

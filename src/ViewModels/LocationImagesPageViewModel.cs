/*
 * Manages the photos attached to one work order ticket location, which is chosen by a navigation
 * query key. Setting the key looks up the location and rebuilds the bound list of item view models
 * from the location's image models. The capture, pick, delete and comment commands change the
 * location's image list or an image model directly. When they change data, they mark the location
 * as not uploaded and persist all work orders through the storage service. Each of them except the
 * comment edit then rebuilds the list. A cap of three images drives both CanAdd and the picker's
 * selection limit.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;
using TelviRia.Models.Bradezo;
using TelviRia.Services.AlertDialog;
using TelviRia.Services.Permission;
using TelviRia.Services.Storage;
using TelviRia.Services.WorkOrderQuery;
using TelviRia.Resources.Strings;

namespace TelviRia.ViewModels;

#nullable enable

[QueryProperty(nameof(LocationPK), "locationPK")]
public partial class LocationImagesPageViewModel : ObservableObject
{
    private readonly IWorkOrderQueryService _workOrderQueryService;
    private readonly IAlertDialogService _alertDialogService;
    private readonly IStorageService _storageService;
    private readonly IPermissionsService permissionsService;
    /// <summary>
    /// Stays null until a key resolves to a location; adding photos does nothing while it is null.
    /// </summary>
    private WorkOrderTicketLocation? _location;

    // Constant for the limit
    private const int MAX_IMAGES = 3;

    [ObservableProperty]
    private string? _locationPK;


    /// <summary>
    /// RefreshList replaces this collection as a whole instead of editing it, so the generated
    /// setter also raises a change for CanAdd; adding to the same instance would not re-evaluate
    /// CanAdd.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanAdd))]
    private ObservableCollection<LocationImageItemViewModel> _locationImages;

    public LocationImagesPageViewModel(
        IWorkOrderQueryService workOrderQueryService,
        IAlertDialogService alertDialogService,
        IStorageService storageService,
        IPermissionsService permissionsService)
    {
        _workOrderQueryService = workOrderQueryService;
        _alertDialogService = alertDialogService;
        _storageService = storageService;
        this.permissionsService = permissionsService;
        _locationImages = new ObservableCollection<LocationImageItemViewModel>();
    }

    /// <summary>
    /// Runs when navigation sets the query property; an unknown key gives a null location and
    /// therefore an empty list.
    /// </summary>
    partial void OnLocationPKChanged(string? value)
    {
        _location = _workOrderQueryService.GetLocationContext(value)?.Location;
        RefreshList();
    }

    // Computed property for button enablement
    public bool CanAdd => LocationImages.Count < MAX_IMAGES;

    private void RefreshList()
    {
        var newCollection = new ObservableCollection<LocationImageItemViewModel>();
        // Wraps each stored image model in an item view model; a null location falls back to the
        // empty collection expression.
        foreach (var image in _location?.WorkOrderTicketLocationImages.Select(i => new LocationImageItemViewModel(i)) ?? [])
        {
            newCollection.Add(image);
        }
        LocationImages = newCollection;
    }

    /// <summary>
    /// If permission is denied, nothing happens. Cancelling the camera is swallowed silently, and
    /// any other failure is shown with its exception message.
    /// </summary>
    [RelayCommand]
    private async Task CaptureImageAsync()
    {
        if (await permissionsService.RequestCameraPermissionAsync())
        {
            if (MediaPicker.Default.IsCaptureSupported)
            {
                try
                {
                    var photo = await MediaPicker.Default.CapturePhotoAsync();
                    if (photo != null)
                    {
                        await ProcessAndAddPhoto(photo);
                    }
                }
                catch (OperationCanceledException)
                {
                    // User cancelled
                }
                catch (Exception ex)
                {
                    await _alertDialogService.ShowErrorDialogAsync($"{AppResources.ErrorCameraCaptureFailedDescription}\n\n{ex.Message}", ex);
                }
            }
            else
            {
                await _alertDialogService.ShowConfirmationAsync(AppResources.ErrorCameraNotSupportedTitle,
                    AppResources.ErrorCameraNotSupportedDescription,
                    AppResources.ButtonContinue,
                    isDismissible: true);
            }
        }
    }

    [RelayCommand]
    private async Task SelectImageAsync()
    {
        if (await permissionsService.RequestPhotoLibraryPermissionAsync())
        {
            // The picker limit is the number of free slots, e.g. one existing image gives 3 - 1 =
            // 2.
            var photos = await MediaPicker.Default.PickPhotosAsync(new MediaPickerOptions { SelectionLimit = MAX_IMAGES - LocationImages.Count });
            if (photos != null)
            {
                // The Take count is computed once, before the loop adds anything. It caps the
                // result even if the picker returns more than asked, e.g. with one image stored,
                // at most two are added.
                foreach (var photo in photos.Take(MAX_IMAGES - LocationImages.Count))
                {
                    await ProcessAndAddPhoto(photo);
                }
            }
        }
    }

    /// <summary>
    /// Reads the whole file into a byte array before the location check, so the file is read even
    /// when no location is loaded.
    /// </summary>
    private async Task ProcessAndAddPhoto(FileResult photo)
    {
        using var sourceStream = File.OpenRead(photo.FullPath);
        using var memoryStream = new MemoryStream();
        await sourceStream.CopyToAsync(memoryStream);
        var bytes = memoryStream.ToArray();

        if (_location != null)
        {
            var image = new WorkOrderTicketLocationImage
            {
                Image = bytes,
                Comments = string.Empty,
                WorkOrderTicketLocationPk = _location.WorkOrderTicketLocationPk,
                ModifiedBy = _storageService.Technician?.FullName ?? "",
                ModifiedDate = DateTime.Now,
            };

            _location?.WorkOrderTicketLocationImages.Add(image);
            // Safe to dereference here because this block only runs after the null check above.
            _location!.IsUploaded = false;
            _storageService.SaveWorkOrders();
            RefreshList();
        }
    }

    [RelayCommand]
    private async Task DeleteImageAsync(LocationImageItemViewModel imageItem)
    {
        var result = await _alertDialogService.ShowConfirmationAsync(
            AppResources.DeleteImageTitle,
            AppResources.DeleteImageDescription,
            AppResources.DeleteImageConfirmButton,
            AppResources.ButtonCancel,
            isDismissible: true);

        // Anything other than true, such as cancel or dismissal, leaves the images untouched.
        if (result == true)
        {
            if (_location?.WorkOrderTicketLocationImages != null)
            {
                var imageToRemove = imageItem.Model;
                // Removes by reference the model that the tapped item wraps.
                _location.WorkOrderTicketLocationImages.Remove(imageToRemove);
                _location.IsUploaded = false;

                // Persist changes to platform storage immediately
                _storageService.SaveWorkOrders();
                RefreshList();
            }
        }
    }

    [RelayCommand]
    private async Task EditImageCommentsAsync(LocationImageItemViewModel imageItem)
    {
        var currentComments = imageItem.Comments ?? string.Empty;
        var newComments = await _alertDialogService.ShowInputAsync(
            title: AppResources.TitleImageComments,
            placeholder: AppResources.LabelComments,
            positiveLabel: AppResources.OK,
            initialValue: currentComments,
            type: Keyboard.Text,
            maxLength: 2000,
            isDismissible: true
        );

        // A null result skips the update, while an empty string is stored as a cleared comment.
        if (newComments != null)
        {
            imageItem.Comments = newComments;
            imageItem.Model.ModifiedBy = _storageService.Technician?.FullName ?? "";
            imageItem.Model.ModifiedDate = DateTime.Now;
            // Relies on a location being loaded, since items only exist when built from _location.
            _location!.IsUploaded = false;
            _storageService.SaveWorkOrders(); // Persist change
        }
    }
}

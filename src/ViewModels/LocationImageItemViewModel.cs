/*
 * Wraps a location image model for binding. Image is built once from the model's bytes, and each
 * load reads them through a fresh MemoryStream. Comments writes through to the model and raises a
 * change only for a different value.
 */
using TelviRia.Models.Bradezo;

namespace TelviRia.ViewModels;

#nullable enable

public class LocationImageItemViewModel(WorkOrderTicketLocationImage model) : ObservableObject
{
    public WorkOrderTicketLocationImage Model { get; } = model;

    public ImageSource? Image { get; } =
        model.Image is { } bytes ? ImageSource.FromStream(() => new MemoryStream(bytes)) : null;

    public string? Comments
    {
        get => Model.Comments;
        set
        {
            if (Model.Comments == value)
                return;
            Model.Comments = value;
            OnPropertyChanged();
        }
    }
}

using CommunityToolkit.Maui.Views;
using TelviRia.Models.Bradezo;
using TelviRia.Resources.Strings;

namespace TelviRia.Views.Dialogs;

/// <summary>
/// Diálogo que pide al técnico que elija un motivo de salida de la WorkOrder.
/// Devuelve el índice del motivo elegido, o -1 si se cancela.
/// </summary>
public partial class WorkOrderExitConfirmationDialog : Popup<int>
{
	public WorkOrderExitConfirmationDialog(List<ExitReason> options)
	{
		InitializeComponent();
		ComboBox.ItemsSource = options;
		ComboBox.SelectedIndex = 0;
	}

	private void PositiveButton_Clicked(object? sender, EventArgs e)
	{
		CloseAsync(ComboBox.SelectedIndex);
	}

	private void NegativeButton_Clicked(object? sender, EventArgs e)
	{
		// -1 = cancelación. El caller debe interpretar este valor antes de usarlo
		// como índice de la lista de motivos.
		CloseAsync(-1);
	}
}

using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IdentityModel.Tokens.Jwt;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Identity.Client;
using Telerik.Maui.Controls.Compatibility;
using TelviRia.Navigation;
using TelviRia.Pages;
using TelviRia.Services;
using TelviRia.ViewModels.Models;

namespace TelviRia.ViewModels
{
    public class MainPageViewModel(IServiceProvider serviceProvider) : ObservableObject
    {
        private readonly IServiceProvider serviceProvider = serviceProvider;
        private readonly Services.ILocationTrackingService? locationTrackingService = serviceProvider.GetService(typeof(Services.ILocationTrackingService)) as Services.ILocationTrackingService;

        private string? name;

        public string? Name
        {
            get { return name; }
            set
            {
                name = value;
                Preferences.Set("SelectedTechnician", value);
                OnPropertyChanged(nameof(Name));
            }
        }

        private string? version;

        public string? Version
        {
            get { return version; }
            set
            {
                version = value;
                OnPropertyChanged(nameof(Version));
            }
        }

        private string welcomeMessage = "Default user";
        private string? initials;

        public string WelcomeMessage
        {
            get => welcomeMessage;
            set => SetProperty(ref welcomeMessage, value);
        }

        public string? Initials
        {
            get => initials;
            set => SetProperty(ref initials, value);
        }

        private int userId;

        public int UserId
        {
            get => userId;
            set => SetProperty(ref userId, value);
        }

        private string currentTicketType = "new";

        public string CurrentTicketType
        {
            get => currentTicketType;
            set => SetProperty(ref currentTicketType, value);
        }

        private object? selectedTicket;
        public object? SelectedTicket
        {
            get => selectedTicket;
            set
            {
                selectedTicket = value;
            }
        }

        private ObservableCollection<TicketListItemViewModel> tickets = [];

        public ObservableCollection<TicketListItemViewModel> Tickets
        {
            get => tickets ?? [];
            set
            {
                tickets = value;
                OnPropertyChanged(nameof(Tickets));
            }
        }

        private bool isRefreshing;

        public bool IsRefreshing
        {
            get => isRefreshing;
            set { isRefreshing = value; OnPropertyChanged(nameof(IsRefreshing)); }
        }

        private bool isLoading;

        public bool IsLoading
        {
            get => isLoading;
            set
            {
                isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        private bool _isPendingPin = false;

        public bool IsPendingPin
        {
            get => _isPendingPin;
            set
            {
                _isPendingPin = value;
                OnPropertyChanged(nameof(IsPendingPin));
            }
        }

        private bool _isInProgress;

        public bool IsInProgress
        {
            get => _isInProgress;
            set
            {
                _isInProgress = value;
                OnPropertyChanged(nameof(IsInProgress));
            }
        }

        private bool _isCompleted;

        public bool IsCompleted
        {
            get => _isCompleted;
            set
            {
                _isCompleted = value;
                OnPropertyChanged(nameof(IsCompleted));
            }
        }

        public void LoadUserInfo()
        {
            if (Microsoft.Maui.Storage.SecureStorage.Default.GetAsync("auth_token").GetAwaiter().GetResult() is string token)
            {
                var jwtToken = new JwtSecurityTokenHandler().ReadJwtToken(token);
                var claims0 = jwtToken.Claims.ToList();
                UserId = int.Parse(claims0.First(c => c.Type == "UserId").Value);
                WelcomeMessage = $"Welcome {claims0.First(c => c.Type == "FirstName").Value}";
                Initials = $"{claims0.First(c => c.Type == "FirstName").Value[0]}{claims0.First(c => c.Type == "LastName").Value[0]}";
            }
        }

        public async Task LoadTickets()
        {
            IsPendingPin = false;
            IsInProgress = false;
            IsCompleted = false;
            try
            {
                IsLoading = true;
                if (SecureStorage.Default.GetAsync("auth_token").GetAwaiter().GetResult() is string token)
                {
                    var ticketsQueryString = $"id={UserId}&type={CurrentTicketType}";
                    string[] warehouseIds = ["62013", "63750"];
                    var restService = serviceProvider.GetService(typeof(IRestService)) as IRestService;
                    var tickets = Task.Run(async () =>
                        await restService!.GetAssignedTickets(token!, ticketsQueryString, CancellationToken.None)
                        .ConfigureAwait(false)
                    );
                    switch (CurrentTicketType)
                    {
                        case "new":
                            IsPendingPin = true;
                            break;
                        case "current":
                            IsInProgress = true;
                            var locations = await restService!.GetCompletedSiteChanges(token);
                            var currentTicketId = tickets.Result?.FirstOrDefault()?.AdHocWorkOrderId;
                            await (locationTrackingService?.UpdateCompletedLocationsAsync(locations, currentTicketId) ?? Task.CompletedTask);
                            break;
                        case "complete":
                            IsCompleted = true;
                            break;
                    }
                    var warehouses = tickets.Result?
                        .Where(t => t.IsWarehouse && !warehouseIds.Contains(t.CustomerCode ?? string.Empty))
                        .ToList();
                    if (warehouses?.Count > 0)
                    {
                        var nonWarehouseTickets = tickets.Result!.Except(warehouses).ToList();
                        var diceRoll = Random.Shared.Next(warehouses.Count);
                        for (var i = 0; i < 2; i++)
                        {
                            var index = (diceRoll + i) % warehouses.Count;
                            var warehouse = warehouses[index];
                            nonWarehouseTickets.Add(warehouse);
                        }
                        Tickets = [.. nonWarehouseTickets];
                    }
                    else
                    {
                        Tickets = tickets.Result!;
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"GetAssignedTickets Error: {ex}");
                await Shell.Current.DisplayAlertAsync("Error", "Sorry there was an error logging in. " + ex.Message, "Alright");
            }
            finally
            {
                IsLoading = false;
            }
        }

        [RelayCommand]
        private async Task RetractPanel()
        {
            await Shell.Current.GoToAsync($"//{nameof(MainPage)}");
        }

        [RelayCommand]
        private async Task GoToDetails()
        {
            var selectedTicket = (TicketListItemViewModel)this.selectedTicket!;
            if (selectedTicket is null)
            {
                await Shell.Current.DisplayAlertAsync("Error", "Unable to load ticket", "Alright");
                return;
            }

            BradezoNavigationHandler.TicketNav!.TicketParams!["Ticket"] = selectedTicket;
            BradezoNavigationHandler.TicketNav!.TicketParams!["Initials"] = $"{selectedTicket.PrimaryTechnicianFirstName?[0]}{selectedTicket.PrimaryTechnicianLastName?[0]}";

            await Shell.Current.GoToAsync($"//{nameof(TicketInfoPage)}");
        }
    }

    public partial class TicketListItemViewModel(
        string customerName,
        int workOrderId,
        string status,
        Color statusPillColor,
        int priority,
        string customerSite,
        string supervisor,
        string supervisorPhone,
        string primaryTechnician,
        string primaryLicense,
        string secondaryTechnician,
        string secondaryLicense,
        string customerPermit,
        string customerAddressLine1,
        string customerAddressLine2,
        string instructions,
        string title,
        int sequence,
        int locationsCompleted,
        int locationsIncomplete,
        int locationsNotStarted,
        string primaryTechnicianFirstName,
        string primaryTechnicianLastName,
        string primaryTechnicianId,
        string customerCode,
        bool customerConfirmationPending,
        bool isWarehouse
    ) : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        public Color StatusPillColor { get; set; } = statusPillColor;
        public string Status { get; set; } = status;
        public int Priority { get; set; } = priority;
        public string CustomerName { get; set; } = customerName;
        public string CustomerSite { get; set; } = customerSite;
        public string Supervisor { get; set; } = supervisor;
        public string SupervisorPhone { get; set; } = supervisorPhone;
        public ICommand CallSupervisorCommand => new RelayCommand(async () => await CallPhoneNumberAsync(SupervisorPhone));
        public string PrimaryTechnician { get; set; } = primaryTechnician;
        public string PrimaryLicense { get; set; } = primaryLicense;
        public string SecondaryTechnician { get; set; } = secondaryTechnician;
        public string SecondaryLicense { get; set; } = secondaryLicense;
        public string CustomerPermit { get; set; } = customerPermit;
        public string CustomerAddressLine1 { get; set; } = customerAddressLine1;
        public string CustomerAddressLine2 { get; set; } = customerAddressLine2;
        public string Instructions { get; set; } = instructions;
        public string Title { get; set; } = title;
        public int Sequence { get; set; } = sequence;
        public int LocationsCompleted { get; set; } = locationsCompleted;
        public int LocationsIncomplete { get; set; } = locationsIncomplete;
        public int LocationsNotStarted { get; set; } = locationsNotStarted;
        public string PrimaryTechnicianFirstName { get; set; } = primaryTechnicianFirstName;
        public string PrimaryTechnicianLastName { get; set; } = primaryTechnicianLastName;
        public string PrimaryTechnicianId { get; set; } = primaryTechnicianId;
        public int WorkOrderNumber { get; set; } = workOrderId;
        public string CustomerCode { get; set; } = customerCode;
        public bool CustomerConfirmationPending { get; set; } = customerConfirmationPending;
        public bool IsWarehouse { get; set; } = isWarehouse;
    }
}

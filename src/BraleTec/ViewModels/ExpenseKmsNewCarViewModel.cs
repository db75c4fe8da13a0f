/*
 * Creates a car for km expenses, or shows a stored one read-only. The parameterless constructor
 * sets up the commands and takes an empty snapshot. The ExpenseCar overload runs it first, then
 * fills the text fields and turns saving off. SaveCar validates the input, sends an insert
 * request, appends the new car to ExpensesService.Cars and sets NavigationService.AddedNewCar
 * before going back.
 */
using System.Windows.Input;
using BraleTec.Resources;
using BraleTec.RestService;
using BraleTec.Services;
using GartaRio.Model;
using GartaRio.Requests;
using Prism.Commands;

namespace BraleTec.ViewModels
{
    /// <summary>
    /// A new car of the user (manufacturer, model, registration), or a saved one shown read-only.
    /// </summary>
    public class ExpenseKmsNewCarViewModel : ObservableViewModel
    {
        /// <summary>
        /// The snapshot taken in the parameterless constructor, which DataChanged compares with.
        /// </summary>
        private readonly string _original;
        private string _selectedManufacturer;
        private string _model;
        private string _registration;

        public ExpenseKmsNewCarViewModel()
        {
            Title = AppResource.Text_ExpensesCarNew;
            CanSave = true;
            SaveCarCommand = new DelegateCommand(async () => await SaveCar());
            CancelCommand = new Command(async () => await NavigationService.GoBack());
            ClearCarModelCommand = new Command(() => Model = string.Empty);
            ClearRegistrationCommand = new Command(() => Registration = string.Empty);
            _original = State();
        }

        /// <summary>
        /// this() runs first, so the commands exist and the snapshot is taken before the car's
        /// values are copied in.
        /// </summary>
        public ExpenseKmsNewCarViewModel(ExpenseCar car) : this()
        {
            Title = car.FullDescription;
            CanSave = false;
            // The whole stored description fills the model field, and no manufacturer is selected.
            _model = car.Description;
            _registration = car.Registration;
        }

        public string Title { get; }
        public bool CanSave { get; }

        /// <summary>
        /// Fixed choices for the manufacturer picker; choosing one is optional.
        /// </summary>
        public List<string> Manufacturers { get; } = new()
        {
            "Audi", "BMW", "Citroën", "Dacia", "Fiat", "Ford", "Hyundai", "Kia", "Mazda", "Mercedes-Benz", "Nissan",
            "Opel", "Peugeot", "Renault", "Seat", "Škoda", "Tesla", "Toyota", "Volkswagen", "Volvo"
        };

        public DelegateCommand SaveCarCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand ClearCarModelCommand { get; }
        public ICommand ClearRegistrationCommand { get; }

        public string SelectedManufacturer
        {
            get => _selectedManufacturer;
            set => Set(ref _selectedManufacturer, value);
        }

        public string Model
        {
            get => _model;
            set
            {
                if (Set(ref _model, value)) Raise(nameof(ModelIsValid));
            }
        }

        public string Registration
        {
            get => _registration;
            set
            {
                if (Set(ref _registration, value)) Raise(nameof(RegistrationIsValid));
            }
        }

        public bool ModelIsValid => !string.IsNullOrWhiteSpace(Model);
        public bool RegistrationIsValid => !string.IsNullOrWhiteSpace(Registration);

        public bool DataChanged() => State() != _original;

        private string State() => string.Join("|", SelectedManufacturer, Model, Registration);

        /// <summary>
        /// Saves the car, described as manufacturer and model, adds it to the user's cars and goes
        /// back.
        /// </summary>
        public async Task SaveCar()
        {
            // The model is checked before the registration, and only the first failure is shown.
            // The manufacturer is not checked.
            var missing = !ModelIsValid ? AppResource.Message_ExpensesModelMissing
                : !RegistrationIsValid ? AppResource.Message_ExpensesRegistrationMissing
                : null;
            if (missing != null)
            {
                App.Notifier.Error(AppResource.Message_CarErrorTitle, missing);
                return;
            }

            // With no manufacturer, the interpolation starts with a space that the outer Trim
            // removes, which leaves just the trimmed model.
            var car = new ExpenseCar { Description = $"{SelectedManufacturer} {Model.Trim()}".Trim(), Registration = Registration.Trim() };
            var request = ExpensesService.NewRequest<InsertCarRequest>();
            request.Description = car.Description;
            request.Registration = car.Registration;
            try
            {
                // The id returned by the insert is stored on the car before the car joins the
                // shared list.
                car.Id = await Actions.InsertCar(request, car);
                ExpensesService.Cars?.Add(car);
                // Reached only after a successful insert.
                NavigationService.AddedNewCar = true;
            }
            catch (Exception ex)
            {
                App.Log("SaveCar: " + ex.Message);
                App.Notifier.Error(AppResource.Message_CarErrorTitle, AppResource.Error_WebService);
                // On failure the page stays open with the entered values, unlike the expense save,
                // which goes back anyway.
                return;
            }
            await NavigationService.GoBack();
        }
    }
}

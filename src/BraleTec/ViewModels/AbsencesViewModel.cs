/*
 * Holds the period and the absences loaded for it. LoadAsync replaces the list with the
 * controller's result for the login given at construction.
 */
using BraleTec.Control;
using ServiceReference1;

namespace BraleTec.ViewModels
{
    /// <summary>
    /// The user's absences in the chosen period, by default the current year.
    /// </summary>
    internal class AbsencesViewModel
    {
        readonly AbsencesController _controller;
        readonly Login _login;

        public DateTime DateFrom { get; set; } = new DateTime(DateTime.Today.Year, 1, 1);
        public DateTime DateTo { get; set; } = new DateTime(DateTime.Today.Year, 12, 31);
        public List<Absence> Absences { get; private set; } = new List<Absence>();

        public AbsencesViewModel(AbsencesController controller, Login login)
        {
            _controller = controller;
            _login = login;
        }

        public async Task LoadAsync()
        {
            // The end is moved to the last second of DateTo's day so that day counts in full. For
            // example, a DateTo at 14:00 becomes 23:59:59 of the same day.
            Absences = await _controller.GetAbsences(_login, DateFrom, DateTo.Date.AddDays(1).AddSeconds(-1));
        }
    }
}

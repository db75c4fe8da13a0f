/*
 * Single shared holder for the user's missions with two separate pieces of state. One is a
 * browsing cursor over UserMissions, moved by SelectToday, MoveNext and MovePrevious. The other is
 * the current mission's ID and address, which each setter and StopMission also write through
 * OfflineDataController.SaveKeyValue. Cursor searches go by list order and Start times, so results
 * depend on how UserMissions is ordered, and missions with no Start never match the date tests.
 */
using BraleTec.Control;
using ServiceReference1;

namespace BraleTec
{

	public class MissionController
	{
		private ServiceReference1.MissionInfo? _nextMission = null;
		private int _currentMissionId;
		public List<ServiceReference1.MissionInfo> UserMissions = new List<ServiceReference1.MissionInfo>();

		private MissionController() { }

		public bool IsEmpty => !UserMissions.Any();

		public int NextMissionId => _nextMission?.ID ?? 0;

		/// <summary>
		/// Picks the first mission starting today, else the first starting later, else the last
		/// with any Start; with none, the cursor is null and NextMissionId is 0.
		/// </summary>
		public void SelectToday()
		{
			_nextMission = UserMissions.FirstOrDefault(m => m.Start.HasValue && m.Start.Value.Date == DateTime.Today);
			if(_nextMission == null)
			{
				_nextMission = UserMissions.FirstOrDefault(m => m.Start.HasValue && m.Start.Value.Date > DateTime.Today);
				if(_nextMission == null)
				{ 
					_nextMission = UserMissions.LastOrDefault(m => m.Start.HasValue);
				}
			}
		}
		public void MoveNext()
		{
			if(IsEmpty)
			{
				_nextMission = null;
				return;
			}
			// Stops at the last list entry by ID, even when later-starting missions sit earlier in
			// the list.
			if (_nextMission != null && _nextMission.ID == UserMissions.Last().ID)
				return;

            // Comparing with > against today's midnight also picks missions later today; a cursor
            // whose Start is null matches nothing and falls back to the last mission.
            if (_nextMission == null)
            {
                _nextMission = UserMissions.FirstOrDefault(m => m.Start > DateTime.Today);
            }
            else
            {
                _nextMission = UserMissions.FirstOrDefault(m => m.Start > _nextMission.Start);
            }
 
			if(_nextMission == null)
			{
				_nextMission = UserMissions.Last();
            }
        }

		public void MovePrevious()
		{
			if (IsEmpty)
			{
				_nextMission = null;
				return;
			}
			if (_nextMission != null && _nextMission.ID == UserMissions.First().ID)
				return;

			if (_nextMission == null)
			{
				_nextMission = UserMissions.LastOrDefault(m => m.Start < DateTime.Today);
			}
			else
			{
				_nextMission = UserMissions.LastOrDefault(m => m.Start < _nextMission.Start);
			}
			if (_nextMission == null)
			{
				_nextMission = UserMissions.First();
			}
		}

		public int CurrentMissionId => _currentMissionId;

		public const string CurrentMissionIdKey = "CurrentMissionId";
		public const string CurrentMissionAddressKey = "CurrentMissionAddress";

        private string _currentMissionAddress = string.Empty;
        public string CurrentMissionAddress => _currentMissionAddress;




        /// <summary>
        /// Uses First, so it throws if no mission has NextMissionId, such as when the cursor is
        /// null and no mission has ID 0.
        /// </summary>
        public string NextMissionAddress => UserMissions.First(m => m.ID == NextMissionId).AdresseNummer;

		public void SetCurrentMission(MissionInfo current)
		{
			_currentMissionId = current.ID;
			_currentMissionAddress = current.AdresseNummer;
			// The save results are discarded, so the in-memory values change without waiting for
			// the writes.
			_ = OfflineDataController.SaveKeyValue(CurrentMissionIdKey,_currentMissionId);
            _ = OfflineDataController.SaveKeyValue(CurrentMissionAddressKey, _currentMissionAddress);
        }

        public void SetCurrentMission(int? missionId, string addressNumber)
        {
            _currentMissionId = missionId ?? 0;
            _currentMissionAddress = addressNumber;
            _ = OfflineDataController.SaveKeyValue(CurrentMissionIdKey, _currentMissionId);
            _ = OfflineDataController.SaveKeyValue(CurrentMissionAddressKey, _currentMissionAddress);
        }

        public void StopMission()
		{
			_currentMissionId = 0;
			_currentMissionAddress = string.Empty;
            _ = OfflineDataController.SaveKeyValue(CurrentMissionIdKey,_currentMissionId);
            _ = OfflineDataController.SaveKeyValue(CurrentMissionAddressKey, _currentMissionAddress);
        }

		readonly static MissionController _single = new MissionController();
		public static MissionController Instance => _single;
	}
}

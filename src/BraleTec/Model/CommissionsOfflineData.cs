/*
 * sqlite-net row with a number, occurrence and text per commission; Id is assigned on insert.
 */
using SQLite;


namespace BraleTec.Model
{
	public class CommissionsOfflineData
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		public string NumberField { get; set; }
		public int OccurrenceField { get; set; }
		public string TextField { get; set; }
	}
}

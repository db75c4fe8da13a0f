/*
 * sqlite-net row with a work code, occurrence and text; Id is assigned on insert.
 */
using SQLite;

namespace BraleTec.Model
{
    public class WorksOfflineData
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		public string CodeField{ get; set; }
		public int OccurrenceField { get; set; }
		public string TextField { get; set; }
	
	}
}

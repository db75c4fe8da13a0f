/*
 * sqlite-net row logging an action with its time and one boolean per kind: come, go, BDE come and
 * go, remark and picture.
 */
using SQLite;
using System;
namespace BraleTec.Model
{
	public class WSAction
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		public DateTime ActionDateTime { get; set; }
		public bool isCome { get; set; }
		public bool isGo { get; set; }
		public bool isComeBDE { get; set; }
		public bool isGoBDE { get; set; }
		public bool isRemark { get; set; }
		public bool isPicture { get; set; }
	}
}

/*
 * sqlite-net row caching a role's id, name, type and three display flags; RoleTypeField is stored
 * as its enum's integer value.
 */
using SQLite;

namespace BraleTec.Model
{
	public class RolesOfflineData
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		public int IDField { get; set; }
		public string NameField { get; set; }
		public ServiceReference1.RoleTypeEnum RoleTypeField { get; set; }
		public bool ShowQrCodeField { get; set; }
		public bool ShowMissionSelectionField { get; set; }
		public bool ShowAddressField{ get; set; }
	
	}
}

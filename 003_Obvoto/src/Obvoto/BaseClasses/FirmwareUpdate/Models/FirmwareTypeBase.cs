/*
 * Named firmware type whose display text is just its name.
 */
namespace Obvoto.BaseClasses.FirmwareUpdate.Models
{
	public class FirmwareTypeBase
	{
		public string Name = "";
		
		public override string ToString()
		{
			return Name;
		}
	}
}

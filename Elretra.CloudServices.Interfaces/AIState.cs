/*
 * Names the states an AIConfig can report; Enabled is zero, so an unset value reads as Enabled.
 */
namespace Elretra.CloudServices.Interfaces
{
	public enum AIState
	{
		Enabled,
		NotAuthorized,
		UpdateRequired,
		Other,
		Unknown
	}
}

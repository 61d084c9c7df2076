namespace Elretra.CloudServices.Interfaces
{
	/// <summary>
	/// wrapper for the query parameters used in the api
	/// 
	/// instance should be created with MakeEditionsAndBuild in the IAiConfigApi,
	/// </summary>
	public interface IEditionsAndBuild
	{
		/// <summary>
		/// only a getter is exposed, so callers cannot change the query.
		/// </summary>
		string Query { get; }
	}
}

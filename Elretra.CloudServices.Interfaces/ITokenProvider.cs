/*
 * Supplies a token asynchronously, with a separate call to persist it.
 */
using System.Threading.Tasks;

namespace Elretra.CloudServices.Interfaces
{
	public interface ITokenProvider
	{
		Task<string> GetTokenAsync();
		void PersistToken();
	}
}

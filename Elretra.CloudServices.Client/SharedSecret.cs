/*
 * Supplies a fixed secret string as the access token, returning it already completed; the secret
 * is readonly, so there is nothing to persist.
 */
using System.Threading.Tasks;
using Elretra.CloudServices.Interfaces;

namespace Elretra.CloudServices.Client
{
    public class SharedSecret: ITokenProvider
    {
        private readonly string _secret;

        public SharedSecret(string secret)
        {
            _secret = secret;
        }

        public Task<string> GetTokenAsync()
        {
            return Task.FromResult(_secret);
        }
        public void PersistToken()
        {
        }
    }
}

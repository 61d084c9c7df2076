/*
 * Default edition module that exposes itself as its own edition data, keeps the injected Unity
 * container, and does no deferred or policy setup.
 */
using Microsoft.Practices.Unity;
using PCmover.Infrastructure;

namespace EditionModule.Default
{
    public class DefaultEditionModule : BaseEditionData
    {
        public IEditionData Data { get { return this; } }

        public DefaultEditionModule( IUnityContainer container )
        {
            _originalContainer = container;
        }

        /// <summary>
        /// Always reports success without using the given container.
        /// </summary>
        public bool DeferredInitialize(IUnityContainer container)
        {
            return true;
        }

        public void InitData(DefaultPolicy policy)
        {
        }
    }
}

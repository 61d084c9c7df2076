// Stand-in for the PCmover application's AI events (PCmover.Infrastructure.Events): the messages
// between the host's screens and the AI module, through the Prism event aggregator.
using Prism.Events;

namespace PCmover.Infrastructure.Events
{
    /// <summary>The user asks about an application; the AI pane shows the application info.</summary>
    public class AiRequestApplicationInfo : PubSubEvent<ApplicationInfo> { }
    public class AiCloseApplicationInfo : PubSubEvent { }
    public class AiEnableAppInfoScreen : PubSubEvent { }
    public class AiEnablePcmoverHelpScreen : PubSubEvent { }
    public class AiEnableCustomizeAndDetailsScreen : PubSubEvent { }
    public class AiDisableCustomizeAndDetailsScreen : PubSubEvent { }
    public class AiRequestCustomizeAndDetailsScreen : PubSubEvent { }
    /// <summary>The migration changed; the payload says whether the user may customize it now.</summary>
    public class AiRequestUpdateTransferDetailsData : PubSubEvent<bool> { }
    public class AiRequestApplyCustomizations : PubSubEvent { }
    public class AiCustomizationsApplied : PubSubEvent { }
    public class AiRequestResetConversation : PubSubEvent { }
    public class AiUpdateQueryLimit : PubSubEvent { }
}

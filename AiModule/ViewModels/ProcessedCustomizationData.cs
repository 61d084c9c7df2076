/*
 * Holds an AI customization response for the UI: assigning AiData flattens its applications, users
 * and files, in that order, into CustomizationItems. The CustomizationItems setter then sorts any
 * list of more than one item by action and then by name. RiskyApps is a separate bindable list.
 */
using AiModule.AiClasses.Assistants.TransferDetails;
using Elretra.Tools.Helpers;
using PCmover.Infrastructure;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace AiModule.ViewModels
{

    public class ProcessedCustomizationData : UiAiResponseData
    {
        public ProcessedCustomizationData(LlTraceSource aiTraceSource) 
        { 
            AiTs = aiTraceSource;
        }
        private AiCustomizeData  _AiData;

        public LlTraceSource AiTs { get; set; }
        public AiCustomizeData AiData
        {
            get { return _AiData; }
            set 
            { 
                // Every assignment rebuilds CustomizationItems. AiData must not be null, since the
                // rebuild reads its three lists.
                SetProperty(ref _AiData, value);
                SetCustomizationItems();
            }
        }
        private ObservableCollection<AiCustomizedItem> _CustomizationItems;
        public ObservableCollection<AiCustomizedItem> CustomizationItems
        {
            get { return _CustomizationItems; }
            set 
            {
                // Groups are ordered by the Action enum's value and names within each group by
                // Name. For example, two items with the same action, "Zoom" and "Acrobat", end up
                // as Acrobat then Zoom. A sorted list is stored as a new collection, not the
                // caller's instance.
                if(value != null && value.Count > 1)
                {
                    var sortedItems = value
                        .GroupBy(item => item.Action)
                        .OrderBy(group => group.Key)
                        .SelectMany(group => group.OrderBy(x => x.Name))
                        .ToList();

                    SetProperty(ref _CustomizationItems, new ObservableCollection<AiCustomizedItem>(sortedItems));
                }
                else
                {
                    // Null, empty or single-item lists are stored as given.
                    SetProperty(ref _CustomizationItems, value);
                }
            }
        }
        private void SetCustomizationItems()
        {
            List<AiCustomizedItem> customizationItems = new List<AiCustomizedItem>();
            foreach (AiCustomizedApp app in AiData.CustomizedApps)
            {
                customizationItems.Add(app);
            }
            foreach (AiCustomizedUser user in AiData.CustomizedUsers)
            {
                customizationItems.Add(user);
            }
            foreach (AiCustomizedFile file in AiData.CustomizedFiles)
            {
                customizationItems.Add(file);
            }
            // Assigned through the property so that the sorting in its setter applies.
            CustomizationItems = new ObservableCollection<AiCustomizedItem>(customizationItems);
        }
        private ObservableCollection<RiskyApp> _RiskyApps;
        public ObservableCollection<RiskyApp> RiskyApps
        {
            get { return _RiskyApps; }
            set { SetProperty(ref _RiskyApps, value); }
        }
    }
}

/*
 * Applies a list of AI-suggested customizations to the PCmover engine in three passes: application
 * selection, user mappings, then file filters. Each pass runs through the engine's CatchCommEx
 * with its own method name. ApplySettings stores the item list and the engine, which all three
 * passes read, so it is the only entry point. After the passes it publishes
 * AiCustomizationsApplied and AiRequestUpdateTransferDetailsData(true), and sets
 * BuildChangelistsRequired on the migration definition. Application changes and successful
 * user-mapping changes OR a CustomizationAffects flag into DirtyCustomizationItems. A user that
 * cannot be matched by account, display or full name gets an error dialog and is skipped.
 */
using AiModule.AiClasses.Assistants.TransferDetails;
using AiModule.Properties;
using Elretra.Pcmover.Contracts;
using Elretra.Tools.Helpers;
using Elretra.Tools.Popups;
using Microsoft.Practices.Unity;
using PCmover.Infrastructure;
using PCmover.Infrastructure.Events;
using Prism.Events;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace AiModule.ViewModels
{
    internal class ProcessCustomizations
    {
        /// <summary>
        /// Assigned by ApplySettings rather than the constructor, and read by every Apply method.
        /// </summary>
        private ObservableCollection<AiCustomizedItem> _AiData;
        private IPCmoverEngine _PcmoverEngine;
        private IEventAggregator _EventAggregator;
        private IMigrationDefinition _MigrationDefinition;
        private LlTraceSource Ts;
        private IUnityContainer _Container;

        public ProcessCustomizations(IUnityContainer container, IEventAggregator eventAggregator, IMigrationDefinition migrationDefinition, LlTraceSource ts)
        {
            Ts = ts;
            _EventAggregator = eventAggregator;
            _Container = container;
            _MigrationDefinition = migrationDefinition;
        }
        /// <summary>
        /// The order is fixed: applications, users, then files. The two events and the change-list
        /// flag come only after all three passes have run.
        /// </summary>
        internal void ApplySettings(ObservableCollection<AiCustomizedItem> aiData, IPCmoverEngine pcmoverEngine)
        {
            _AiData = aiData;
            _PcmoverEngine = pcmoverEngine;
            ApplyApplicationSettings();
            ApplyUserSettings();
            ApplyFileSettings();
            _EventAggregator.GetEvent<AiCustomizationsApplied>().Publish();
            _EventAggregator.GetEvent<AiRequestUpdateTransferDetailsData>().Publish(true);
            _MigrationDefinition.BuildChangelistsRequired = true;
        }
        private void ApplyApplicationSettings()
        {
            _PcmoverEngine.CatchCommEx(()=>
                {
                    // The foreach casts each item, so every item whose Type is Application must be
                    // an AiCustomizedApp.
                    foreach (AiCustomizedApp customization in _AiData.Where(x => x.Type == AiCustomizedType.Application))
                    {
                        // Names are trimmed on both sides but compared case-sensitively: " Foo "
                        // matches "Foo", while "foo" does not. Every matching engine entry is
                        // changed, not just the first.
                        var apps = _PcmoverEngine.ApplicationList.Where(a => a.AppName.Trim() == customization.Name.Trim());
                        if (apps.Any())
                        {
                            foreach (ApplicationInfo app in apps)
                            {
                                // Any action other than Transfer deselects the application.
                                bool select = customization.Action == AiCustomizedAction.Transfer;
                                Ts.TraceInformation($"Calling ChangeApplicationSelection for {app.AppName} (Selected={select})");
                                _PcmoverEngine.ChangeApplicationInfo(app.Data, select, SelectedReason.ApplicationReason);
                                _MigrationDefinition.DirtyCustomizationItems |= CustomizationAffects.Applications;
                            }
                        }
                        else
                        {
                            Ts.TraceInformation($"Application {customization.Name} not found in _PcmoverEngine.ApplicationList.");
                        }
                    }
                }, nameof(ApplyApplicationSettings));
        }
        private void ApplyUserSettings()
        {
            _PcmoverEngine.CatchCommEx(()=>
            {
                // Runs before any lookup in Users below, including the trace of old users.
                _PcmoverEngine.RetrieveUsers();
            
                var customizedUsers = _AiData.Where(x => x.Type == AiCustomizedType.User);
                Ts.TraceInformation($"PCmoverEngine old users:");
                foreach (UserMapping mapping in _PcmoverEngine.Users.Mappings)
                {
                    Ts.TraceInformation($"    AccountName:{mapping.Old?.AccountName}, DisplayName:{mapping.Old?.DisplayName}");
                }


                // The try sits inside the loop, so an exception for one user is logged and the
                // remaining users are still processed.
                foreach (AiCustomizedUser user in customizedUsers)
                {
                    try
                    {
                        // Lookup falls back from AccountName to DisplayName to FullName, each
                        // compared in lower case, and the first match wins. For example, a
                        // user.Name of "Alice" matches AccountName "alice".
                        var mapping = _PcmoverEngine.Users.Mappings.FirstOrDefault(u => u.Old.AccountName?.ToLower() == user.Name.ToLower());
                        if (mapping == null)
                        {
                            Ts.TraceInformation($"No AccountName matches found for {user.Name}");
                            mapping = _PcmoverEngine.Users.Mappings.FirstOrDefault(u => u.Old.DisplayName?.ToLower() == user.Name.ToLower());
                            if (mapping == null)
                            {
                                Ts.TraceInformation($"No DisplayName matches found for {user.Name}");
                                mapping = _PcmoverEngine.Users.Mappings.FirstOrDefault(u => u.Old.FullName?.ToLower() == user.Name.ToLower());
                                if (mapping == null)
                                {
                                    Ts.TraceInformation($"No FullName matches found for {user.Name}");
                                    string message = string.Format(Resources.Error_CantProcessUserMapping, user.Name);
                                    Ts.TraceInformation(message);
                                    // continue skips only this user; the dialog call is not
                                    // awaited, so the loop goes on at once.
                                    ShowError(message);
                                    continue;
                                }
                                else
                                {
                                    Ts.TraceInformation($"Found match for user {mapping.Old?.FullName}");
                                }
                            }
                            else
                            {
                                Ts.TraceInformation($"Found match for user {mapping.Old?.DisplayName}");
                            }

                        }
                        else
                        {
                            Ts.TraceInformation($"Found match for user {mapping.Old?.AccountName}");
                        }
                        if (user.Action == AiCustomizedAction.Transfer)
                        {
                            // A new account with no target name is created as a copy of the old
                            // user's details.
                            if (user.Create && string.IsNullOrEmpty(user.TargetUser))
                            {
                                mapping.New = new UserDetail(mapping.Old);
                                mapping.Create = true;

                            }
                            else if (user.Create == true)
                            {
                                // A new account with a target name uses that name as both account
                                // and qualified name and keeps the old email.
                                mapping.New = new UserDetail
                                {
                                    AccountName = user.TargetUser,
                                    QualifiedName = user.TargetUser,
                                    Email = mapping.Old?.Email
                                };
                                mapping.Create = true;
                            }
                            else
                            {
                                Ts.TraceInformation($"Create=false, so the user must exist.");
                                // With Create false the user must map to an existing account, and
                                // the target defaults to the user's own name when none is given.
                                var targetUserName = string.IsNullOrEmpty(user.TargetUser) ? user.Name : user.TargetUser;
                                Ts.TraceInformation($"Target user is {targetUserName}");
                                Ts.TraceInformation($"UnusedOnNew users:");
                                foreach (UserDetail unusedUser in _PcmoverEngine.Users.UnusedOnNew)
                                {
                                    Ts.TraceInformation($"    AccountName:{unusedUser.AccountName}, DisplayName:{unusedUser.DisplayName}");
                                }
                                // Unused accounts on the new machine are searched by AccountName,
                                // then DisplayName, with exact case.
                                var targetUser = _PcmoverEngine.Users.UnusedOnNew.FirstOrDefault(x => x.AccountName == targetUserName);
                                if (targetUser == null)
                                {
                                    targetUser = _PcmoverEngine.Users.UnusedOnNew.FirstOrDefault(x => x.DisplayName == targetUserName);
                                }
                                if (targetUser == null)
                                {
                                    Ts.TraceInformation($"UnusedOnNew user not found for {targetUserName}.  Searching existing mappings");

                                    // If no unused account matches, the target may already be
                                    // taken by another mapping, searched case-insensitively by its
                                    // New account or display name.
                                    var existingMapping = _PcmoverEngine.Users.Mappings.FirstOrDefault(u => u.New?.AccountName?.ToLower() == targetUserName.ToLower());

                                    if (existingMapping == null)
                                    {
                                        existingMapping = _PcmoverEngine.Users.Mappings.FirstOrDefault(u => u.New?.DisplayName?.ToLower() == targetUserName.ToLower());
                                    }
                                    if (existingMapping != null)
                                    {
                                        // The target is captured before the other mapping's New is
                                        // cleared. That mapping is released, so this user can take
                                        // the account.
                                        targetUser = existingMapping.New;

                                        Ts.TraceInformation($"Removing current mapping for {existingMapping.Old.AccountName} as {mapping.Old.AccountName}it's being mapped to {targetUserName} now");
                                        existingMapping.Create = false;
                                        existingMapping.New = null;
                                        var mapResult = _PcmoverEngine.ChangeUserMapping(existingMapping);
                                        if (mapResult.Result == CustomizationResult.Success)
                                        {
                                            _MigrationDefinition.DirtyCustomizationItems |= CustomizationAffects.UserMapping;
                                        }
                                        else
                                        {
                                            Ts.TraceError($"ChangeUserMapping failed for {existingMapping.Old.AccountName}. Message: {mapResult.Message}");
                                        }
                                    }
                                    else
                                    {
                                        Ts.TraceInformation($"existing UserDetail not found.");
                                    }
                                }
                                if (targetUser != null)
                                {
                                    mapping.New = targetUser;
                                    // The old email is copied only when the target account has
                                    // none and the old user has one.
                                    if (string.IsNullOrEmpty(mapping.New.Email))
                                    {
                                        if (!string.IsNullOrEmpty(mapping.Old?.Email))
                                        {
                                            mapping.New.Email = mapping.Old?.Email;
                                        }
                                    }
                                    mapping.Create = false;
                                }
                                else
                                {
                                    Ts.TraceInformation("Mapping to same user");

                                    // With no target found, the user maps to a copy of its own
                                    // details, and Create keeps whatever value the mapping already
                                    // had.
                                    mapping.New = new UserDetail(mapping.Old);
                                }
                            }


                            Ts.TraceInformation($"Calling ChangeUserMapping (old={mapping.Old.AccountName}, new={mapping.New.AccountName}), create={mapping.Create}");
                            // One call serves all three Transfer cases; the dirty flag is set only
                            // on Success, and any other result is logged as an error.
                            var retVal = _PcmoverEngine.ChangeUserMapping(mapping);
                            if (retVal.Result == CustomizationResult.Success)
                            {
                                _MigrationDefinition.DirtyCustomizationItems |= CustomizationAffects.UserMapping;
                            }
                            else
                            {
                                Ts.TraceError($"ChangeUserMapping failed for {mapping.Old.AccountName}. Message: {retVal.Message}");
                            }
                        }
                        else if (user.Action == AiCustomizedAction.Deselect)
                        {
                            // Deselect only touches mappings that currently have a target;
                            // clearing New and Create takes the user out of the transfer. Actions
                            // other than Transfer and Deselect leave the mapping untouched.
                            if (mapping.New != null)
                            {
                                mapping.Create = false;
                                mapping.New = null;
                                Ts.TraceInformation($"Calling ChangeUserMapping (old={mapping.Old.AccountName}, new=null)");
                                var retVal = _PcmoverEngine.ChangeUserMapping(mapping);
                                if (retVal.Result == CustomizationResult.Success)
                                {
                                    _MigrationDefinition.DirtyCustomizationItems |= CustomizationAffects.UserMapping;
                                }
                                else
                                {
                                    Ts.TraceError($"ChangeUserMapping failed for {mapping.Old.AccountName}. Message: {retVal.Message}");
                                }
                            }
                            else
                            {
                                Ts.TraceInformation($"{user.Name} is not transferring, so no changes required.");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Ts.TraceException(ex, nameof(ApplyUserSettings));
                    }
                }
            }, nameof(ApplyUserSettings));
        }
        // In a method of its own, so that the user mapping above compiles without WPF's types (under Mono).
        private void ShowError(string message) => WPFMessageBox.ShowDialogAsync(_Container, _EventAggregator, message, Resources.ERROR);
        /// <summary>
        /// Null and empty strings count as equal; otherwise the comparison ignores case. For
        /// example, (null, "") and ("Docs", "docs") match, but ("", "x") and ("x", null) do not.
        /// </summary>
        private bool StringMatches(string s1, string s2)
        {
            if (string.IsNullOrEmpty(s1))
            {
                return string.IsNullOrEmpty(s2);
            }
            return string.Compare(s1, s2, true) == 0;
        }
        private void ApplyFileSettings()
        {
            _PcmoverEngine.CatchCommEx(()=>
            { 
            var customizedFiles = _AiData.Where(x => x.Type == AiCustomizedType.File);
            // Disk data is retrieved only when at least one file item exists.
            if (customizedFiles.Any())
            {
                _PcmoverEngine.RetrieveDiskData();
                foreach (AiCustomizedFile customizedFile in customizedFiles)
                {
                    bool include = customizedFile.Action == AiCustomizedAction.Transfer;
                    // An existing filter is reused only when both its pattern and its perceived
                    // type match the item.
                    var filter = _PcmoverEngine.FileFilters.FirstOrDefault(x =>
                        StringMatches(x.filter, customizedFile.Name)
                        && StringMatches(x.perceivedType, customizedFile.FileType)
                        );
                    if (filter == null)
                    {
                        // A filter with no match is added with an empty third argument and the
                        // item's include flag.
                        filter = new FileFilter(customizedFile.Name, include, "", customizedFile.FileType);
                        Ts.TraceInformation($"Calling AddFileFilter for {customizedFile.Name}{customizedFile.FileType} (transfer={include})");
                        _PcmoverEngine.AddFileFilter(filter);
                    }
                    else
                    {
                        // ChangeFileFilter addresses the filter by its position, so the index is
                        // read from the engine's list before the change.
                        int index = _PcmoverEngine.FileFilters.IndexOf(filter);
                        filter.transfer = include;
                        Ts.TraceInformation($"Calling ChangeFileFilter for {customizedFile.Name}{customizedFile.FileType} (transfer={include})");
                        _PcmoverEngine.ChangeFileFilter(index, filter);
                    }
                }
            }
            }, nameof(ApplyFileSettings));
        }
    }
}

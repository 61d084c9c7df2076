// Stand-in for the PCmover engine's contract types of users, file filters and customization results
// (Elretra.Pcmover.Contracts): a user of the old computer is mapped to one of the new computer, or
// created there, or not transferred.
using System;
using System.Collections.Generic;

namespace Elretra.Pcmover.Contracts
{
    public class UserDetail
    {
        public string AccountName { get; set; }
        public string QualifiedName { get; set; }
        public string UserName { get; set; }
        public string DisplayName { get; set; }
        public string FullName { get; set; }
        public string Email { get; set; }

        public UserDetail()
        {
        }

        public UserDetail(UserDetail other)
        {
            AccountName = other.AccountName;
            QualifiedName = other.QualifiedName;
            UserName = other.UserName;
            DisplayName = other.DisplayName;
            FullName = other.FullName;
            Email = other.Email;
        }
    }

    public class UserMapping
    {
        public UserDetail Old { get; set; }
        /// <summary>The user on the new computer; null when the old user does not transfer.</summary>
        public UserDetail New { get; set; }
        /// <summary>New is created on the new computer.</summary>
        public bool Create { get; set; }
    }

    public class UserMappings
    {
        public List<UserMapping> Mappings { get; set; } = new List<UserMapping>();
        /// <summary>Users of the new computer that no old user is mapped to.</summary>
        public List<UserDetail> UnusedOnNew { get; set; } = new List<UserDetail>();
    }

    public enum CustomizationResult
    {
        Success,
        Failed,
    }

    public class CustomizationResultInfo
    {
        public CustomizationResult Result { get; set; }
        public string Message { get; set; }
    }

    [Flags]
    public enum CustomizationAffects
    {
        None = 0,
        Applications = 1,
        UserMapping = 2,
    }

    /// <summary>Which files transfer: by name pattern, folder and perceived type (e.g. "video").</summary>
    public class FileFilter
    {
        public string filter;
        public bool transfer;
        public string folder;
        public string perceivedType;

        public FileFilter()
        {
        }

        public FileFilter(string filter, bool transfer, string folder, string perceivedType)
        {
            this.filter = filter;
            this.transfer = transfer;
            this.folder = folder;
            this.perceivedType = perceivedType;
        }
    }

    public enum ReportType
    {
        Applications,
        UserProfiles,
        Summary,
    }
}

// Stand-in for the EWS Managed API: folders, kept as directories below EWS_STANDIN_ROOT, each
// holding its folder class in the file .FolderClass.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public class Folder
    {
        readonly ExchangeService service;

        public Folder(ExchangeService service)
        {
            this.service = service;
        }

        public FolderId Id { get; private set; }
        public string DisplayName { get; set; }
        public string FolderClass { get; set; }

        public static Folder Bind(ExchangeService service, FolderId id) => Read(service, service.FolderPath(id));

        public void Load()
        {
            Folder stored = Bind(service, Id);
            DisplayName = stored.DisplayName;
            FolderClass = stored.FolderClass;
        }

        public void Save(FolderId parentFolderId)
        {
            string parent = service.FolderPath(parentFolderId);
            if (Directory.GetDirectories(parent).Any(dir => string.Equals(Path.GetFileName(dir), DisplayName, StringComparison.OrdinalIgnoreCase)))
            {
                throw new ServiceResponseException("A folder with the specified name already exists.");
            }
            Id = Read(service, Server.MakeFolder(Path.Combine(parent, DisplayName), FolderClass)).Id;
        }

        internal static Folder Read(ExchangeService service, string dir)
        {
            string classFile = Path.Combine(dir, ".FolderClass");
            return new Folder(service)
            {
                Id = new FolderId(dir.Substring(Server.Root.Length + 1)),
                DisplayName = Path.GetFileName(dir),
                FolderClass = File.Exists(classFile) ? File.ReadAllText(classFile) : "",
            };
        }
    }

    public class FolderId
    {
        public FolderId(WellKnownFolderName folderName)
        {
            FolderName = folderName;
        }

        public FolderId(WellKnownFolderName folderName, Mailbox mailbox) : this(folderName)
        {
            Mailbox = mailbox;
        }

        // A folder found or made on the server: its directory below EWS_STANDIN_ROOT.
        internal FolderId(string uniqueId)
        {
            UniqueId = uniqueId;
        }

        internal WellKnownFolderName FolderName { get; }
        internal Mailbox Mailbox { get; }
        internal string UniqueId { get; }

        public static implicit operator FolderId(WellKnownFolderName folderName) => new FolderId(folderName);

        public override string ToString() => UniqueId ?? FolderName + (Mailbox == null ? "" : " (" + Mailbox.Address + ")");
    }

    public class FolderView
    {
        public FolderView(int pageSize)
        {
            PageSize = pageSize;
        }

        public int PageSize { get; }
        public FolderTraversal Traversal { get; set; }
        public PropertySet PropertySet { get; set; }
    }

    public class FindFoldersResults
    {
        public int TotalCount { get; internal set; }
        public List<Folder> Folders { get; internal set; }
    }

    public class PropertyDefinition
    {
    }

    public static class FolderSchema
    {
        public static readonly PropertyDefinition DisplayName = new PropertyDefinition();
    }

    public class PropertySet
    {
        /// <summary>
        /// Both arguments are ignored in this stub, so a view's PropertySet limits nothing, while
        /// in the EWS Managed API it picks which properties the server returns.
        /// </summary>
        public PropertySet(BasePropertySet basePropertySet, params PropertyDefinition[] additionalProperties) { }
    }

    public abstract class SearchFilter
    {
        internal abstract bool Matches(Folder folder);

        // Folders are searched by display name alone, the one property FolderSchema holds.
        public sealed class IsEqualTo : SearchFilter
        {
            readonly object value;

            /// <summary>
            /// In this stub propertyDefinition is ignored and DisplayName is always compared, while
            /// the EWS Managed API's IsEqualTo tests whichever property it is given.
            /// </summary>
            public IsEqualTo(PropertyDefinition propertyDefinition, object value)
            {
                this.value = value;
            }

            internal override bool Matches(Folder folder) => string.Equals(folder.DisplayName, Convert.ToString(value), StringComparison.OrdinalIgnoreCase);

            public override string ToString() => "DisplayName = " + value;
        }
    }
}

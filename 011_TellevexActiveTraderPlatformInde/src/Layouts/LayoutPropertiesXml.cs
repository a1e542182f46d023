/*
 * Data-contract form of a single layout's properties, built from a LayoutProperties and written
 * back onto one with CopyTo. Both directions carry the same ten values. Context is replaced with
 * the result of Clone(), or with a new Context when null, so neither side keeps the other's
 * Context instance.
 */
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.CommonUI.Services;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Layouts
{
    [DataContract]
    public class LayoutPropertiesXml
    {
        public LayoutPropertiesXml(LayoutProperties properties)
        {
            IsCustom = properties.IsCustom;
            IsDeletable = properties.IsDeletable;
            IsDefault = properties.IsDefault;
            Name = properties.Name;
            Type = properties.Type;
            ExtendedProperties = properties.ExtendedProperties;
            // The same Contents collection instance is stored here, so changes to the source
            // layout's tool list show up in this object until CopyTo builds a separate collection.
            Contents = properties.Contents;
            Context = properties.Context != null ? properties.Context.Clone() : new Context();
            IsLeftSideBarCollapsed = properties.IsLeftSideBarCollapsed;
            IsRightSideBarCollapsed = properties.IsRightSideBarCollapsed;
        }

        public void CopyTo(LayoutProperties properties)
        {
            properties.IsCustom = IsCustom;
            properties.IsDeletable = IsDeletable;
            properties.IsDefault = IsDefault;
            properties.Name = Name;
            properties.Type = Type;
            properties.ExtendedProperties = ExtendedProperties;
            // A new ObservableCollection holding the same ToolProperties items is created here.
            // Its constructor throws ArgumentNullException if Contents is null.
            properties.Contents = new ObservableCollection<ToolProperties>(Contents);
            properties.Context = Context != null ? Context.Clone() : new Context();
            properties.IsLeftSideBarCollapsed = IsLeftSideBarCollapsed;
            properties.IsRightSideBarCollapsed = IsRightSideBarCollapsed;
        }

        [DataMember]
        public bool IsCustom { get; set; }

        [DataMember]
        public bool IsDeletable { get; set; }

        [DataMember]
        public bool IsDefault { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public string ExtendedProperties { get; set; }

        [DataMember]
        public ObservableCollection<ToolProperties> Contents { get; set; }

        [DataMember]
        public Context Context { get; set; }

        [DataMember]
        public bool IsLeftSideBarCollapsed { get; set; }

        [DataMember]
        public bool IsRightSideBarCollapsed { get; set; }
    }
}

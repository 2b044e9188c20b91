// Stand-in for SharePoint Server (can't be had here): what the people picker gets from a claim provider.
using System.Collections;
using System.Collections.Generic;
using Microsoft.SharePoint.Administration.Claims;

namespace Microsoft.SharePoint.WebControls
{
    public class PickerEntity
    {
        public SPClaim Claim { get; set; }
        public string Description { get; set; }
        public string DisplayText { get; set; }
        public Hashtable EntityData { get; } = new Hashtable();
        public string EntityType { get; set; }
        public bool IsResolved { get; set; }
        public string EntityGroupName { get; set; }
    }

    public static class PeopleEditorEntityDataKeys
    {
        public const string DisplayName = "DisplayName";
    }

    public class SPProviderHierarchyTree
    {
        public SPProviderHierarchyTree(string providerName, string name, string hierarchyNodeID, bool hasChildren)
        {
            // providerName is dropped here, while SharePoint's tree keeps it as ProviderName.
            Name = name;
            HierarchyNodeID = hierarchyNodeID;
            HasChildren = hasChildren;
        }

        public string Name { get; private set; }
        public string HierarchyNodeID { get; private set; }
        public bool HasChildren { get; private set; }
        public List<SPProviderHierarchyNode> Children { get; } = new List<SPProviderHierarchyNode>();
        public List<PickerEntity> EntityData { get; } = new List<PickerEntity>();

        public void AddChild(SPProviderHierarchyNode node) { Children.Add(node); }

        public void AddEntity(PickerEntity entity) { EntityData.Add(entity); }

        public void AddEntities(IEnumerable<PickerEntity> entities) { EntityData.AddRange(entities); }
    }

    public class SPProviderHierarchyNode : SPProviderHierarchyTree
    {
        public SPProviderHierarchyNode(string providerName, string name, string hierarchyNodeID, bool hasChildren)
            : base(providerName, name, hierarchyNodeID, hasChildren) { }
    }

    public enum SPSchemaElementType { Both }

    public class SPSchemaElement
    {
        public SPSchemaElement(string key, string displayName, SPSchemaElementType type)
        {
            // The type argument is ignored here, while SharePoint keeps it as the element's Type.
            Key = key;
            DisplayName = displayName;
        }

        public string Key { get; private set; }
        public string DisplayName { get; private set; }
    }

    public class SPProviderSchema
    {
        public List<SPSchemaElement> SchemaElements { get; } = new List<SPSchemaElement>();

        public void AddSchemaElement(SPSchemaElement element) { SchemaElements.Add(element); }
    }
}

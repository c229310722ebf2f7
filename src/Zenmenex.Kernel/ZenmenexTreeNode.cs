using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Zenmenex.Kernel.EC;
using Zenmenex.Resource.Data;
using ZenmenexData;

namespace Zenmenex.Kernel
{
    /// <summary>
    /// 名称组树节点: tree nodes of the project structure tree built from named groups.
    /// </summary>
    public static class ZenmenexTreeNode
    {
        /// <summary>
        /// Fills node from a named group: its text is the tree node name the group links to
        /// (ZENMENEXBaseEntity.linknode_name, else the group element's description), its tag the
        /// group element, and one child per member element that still exists, tagged with it.
        /// </summary>
        public static void gen_NameGroupTreeNode(NamedGroup group, ref TreeNode node)
        {
            if (node == null)
            {
                node = new TreeNode();
            }

            node.Nodes.Clear();
            Element groupElement = group.GetElement();
            if (groupElement == null)
            {
                return;
            }

            ZENMENEXBaseEntity entity = ECClassHandler.GetMainInfoObject<ZENMENEXBaseEntity>(groupElement);
            node.Text = entity != null && !string.IsNullOrEmpty(entity.linknode_name) ? entity.linknode_name : groupElement.Description;
            node.Tag = groupElement;
            node.Checked = true;

            foreach (Element member in NameGroupHelper.GetGroupElements(groupElement, groupElement.DgnModel))
            {
                if (member == null)
                {
                    continue;
                }

                TreeNode child = new TreeNode(GetNodeName(member));
                child.Tag = member;
                child.Checked = true;
                node.Nodes.Add(child);
            }
        }

        /// <summary>
        /// Deletes the model's named groups that have no member left.
        /// </summary>
        public static void clear_emptyNamedGroup(DgnModel model)
        {
            List<NamedGroup> groups = new NamedGroupCollection(model).ToList();
            foreach (NamedGroup group in groups)
            {
                Element groupElement = group.GetElement();
                bool empty;
                if (groupElement != null)
                {
                    empty = NameGroupHelper.GetGroupElements(groupElement, model).All(e => e == null);
                }
                else
                {
                    uint memberCount;
                    uint collectionMemberCount;
                    group.GetMemberCount(out memberCount, out collectionMemberCount);
                    empty = memberCount == 0;
                }

                if (empty)
                {
                    group.DeleteFromFile();
                }
            }
        }

        /// <summary>
        /// A cell named after a part shows the part's description, another cell its name, any
        /// other element its type name.
        /// </summary>
        private static string GetNodeName(Element element)
        {
            CellHeaderElement cell = element as CellHeaderElement;
            if (cell != null && !string.IsNullOrEmpty(cell.CellName))
            {
                RoadSubgradName subName;
                if (Enum.TryParse(cell.CellName, out subName) && Enum.IsDefined(typeof(RoadSubgradName), subName))
                {
                    return BELLEROUtil.GetDescriptionByEnum(subName);
                }

                return cell.CellName;
            }

            return element.TypeName;
        }
    }
}

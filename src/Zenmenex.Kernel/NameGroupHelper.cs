/*
 * Builds and manages named groups in a DgnModel through the Bentley DgnPlatform API. It can create
 * a group from a list of elements, find a group that holds an element, list a group's members, and
 * delete a group together with its members. Each method that takes a group element wraps it, with
 * the model, in a new NamedGroup. DeleteGroupElement and GetNamedGroup both call GetGroupElements
 * first and give up when it returns null.
 */
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using System.Collections.Generic;
using System.Linq;

namespace Zenmenex.Kernel
{
    /// <summary>
    /// 名称组帮助类
    /// https://communities.bentley.com/products/microstation/program_management___programming/f/microstation-v8i-programming-forum/34872/-release-c-add-and-get-element-from-named-group
    /// 通过名称组添加元素
    /// </summary>
    public class NameGroupHelper
    {
        /// <summary>
        /// 创建名称组
        /// </summary>
        /// <param name="groupName">组名</param>
        /// <param name="eles">集合元素</param>
        /// <returns>名称组元素</returns>
        public static Element CreateNameGroup(DgnModel model, string groupName, List<Element> eles, string levelName = "")
        {
            //创建一个名称组并获得名称组元素对象
            const string cDescription = "sample";
            NamedGroupFlags flags = new NamedGroupFlags();
            NamedGroupMemberFlags newNamedGroupMemFlags = new NamedGroupMemberFlags();
            // The name is made unique from groupName, so a clashing name yields a group whose name
            // differs from the one passed in.
            NamedGroup namedGroup = new NamedGroup(new NamedGroupCollection(model).GetUniqueNameFromBase(groupName), cDescription, flags, model);
            foreach (Element ele in eles)
            {
                if (ele != null)
                {
                    // An empty levelName leaves the elements on their current levels; otherwise
                    // each one is moved to that level before it joins the group.
                    if (levelName != "")
                    {
                        GeometryHelper.AddtoLevel(ele, levelName, 9u);
                    }
                    // Members are added by ElementId, and null entries in eles are skipped.
                    namedGroup.AddMember(ele.ElementId, model, newNamedGroupMemFlags);
                }
            }
            // The group is written to the file before its element is read back and returned.
            namedGroup.WriteToFile(true);
            return namedGroup.GetElement();
        }



        /// <summary>
        /// 获取元素所在的组
        /// </summary>
        public static Element GetNameGroupElement(DgnModel model, Element ele)
        {
            NamedGroupCollection namedGroupCollection = new NamedGroupCollection(model);
            Element[] groups = NamedGroup.GetGroupsContaining(ele);
            // An element in no group yields null; if it is in several, only the first one returned
            // is used.
            if (groups.Length == 0)
            {
                return null;
            }
            return groups[0];
        }


        public static bool DeleteGroupElement(Element groupEle, DgnModel model)
        {
            // Members are gathered before anything is deleted, because once the group is gone it
            // can no longer list them.
            List<Element> elements = GetGroupElements(groupEle,model);
            if (elements == null)
            {
                return false;
            }
            else
            {
                //删除名称组
                NamedGroup nameGroup = new NamedGroup(groupEle, model);
                nameGroup.DeleteFromFile();
                // The group record and the group element are both removed, and only then are the
                // member elements deleted.
                groupEle.DeleteFromModel();
                //删除名称组中的元素
                foreach (Element ele in elements)
                {
                    // A member already deleted from the model reads back as null.
                    if (ele != null)
                    {
                        ele.DeleteFromModel();
                    }
                }
                return true;
            }
        }


        /// <summary>
        /// 获取名称组
        /// </summary>
        public static NamedGroup GetNamedGroup(Element groupEle, DgnModel model)
        {
            List<Element> elements = GetGroupElements(groupEle, model);
            if (elements == null)
            {
                return null;
            }
            else
            {
                // A null member list gives null; otherwise a fresh NamedGroup wraps the group
                // element.
                return new NamedGroup(groupEle, model);
            }
        }

        /// <summary>
        /// 获取组元素内的所有元素对象
        /// 注意可能存在空值问题。namedGroup为空
        /// </summary>
        public static List<Element> GetGroupElements(Element groupEle,DgnModel model)
        {
            NamedGroup namedGroup = new NamedGroup(groupEle, model);
            if (namedGroup==null)
            {
                return null;
            }
            List<Element> eles = new List<Element>();
            uint memberNum;
            uint collectionMemberCount;
            namedGroup.GetMemberCount(out memberNum, out collectionMemberCount);
            // Members are read by index from 0 to memberNum minus 1, so a group of three gives
            // indexes 0, 1 and 2.
            for (uint i = 0; i < memberNum; i++)
            {
                // The returned list can hold null entries, which callers such as
                // DeleteGroupElement skip.
                Element ele = namedGroup.GetMember(i).GetElement();
                eles.Add(ele);
            }
            return eles;
        }

    }
}

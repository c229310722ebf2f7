namespace Zenmenex.Resource.Data
{
    /// <summary>
    /// 名称组的基本数据, stored as EC data on a named group's element.
    /// </summary>
    public class ZENMENEXBaseEntity
    {
        public ZENMENEXBaseEntity()
        {
            linknode_name = string.Empty;
        }

        /// <summary>
        /// 关联的树节点名称; empty = not linked, and the group is left out of the bridge tree.
        /// </summary>
        public string linknode_name { get; set; }
    }
}

using Newtonsoft.Json;
using System.Collections.Generic;


namespace CybeTia.Utility.UI
{
    /// <summary>
    /// 菜单节点
    /// <para>菜单以树的结构生成，叶子节点参数则为操作内容。</para>
    ///<para>权限管理，每棵树仅需将顶级节点关联相应权限的人员即可</para>
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class MenuNode<T>
    {
        /// <summary>
        /// 菜单名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 是否为叶子节点
        /// </summary>
        public bool IsLeaf { get; set; }
        /// <summary>
        /// 子菜单
        /// </summary>
        public List<MenuNode<T>> Children { get; set; }

        /// <summary>
        /// 操作参数完整定义
        /// </summary>
        public T Metadata { get; set; }

        /// <summary>
        /// 转化为json
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            // Serializes this node with its whole Children subtree and Metadata using Json.NET
            // defaults; a null Children list is written as null, not as an empty array.
            return JsonConvert.SerializeObject(this);
        }
    }

    /// <summary>
    /// 菜单节点
    /// <para>菜单以树的结构生成，叶子节点参数则为操作内容</para>
    /// <para>权限管理，每棵树仅需将顶级节点关联相应权限的人员即可</para>
    /// </summary>
    public class MenuNode
    {
        /// <summary>
        /// 菜单名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 是否为叶子节点
        /// </summary>
        public bool IsLeaf { get; set; }

        /// <summary>
        /// 子菜单
        /// </summary>
        public MenuNode[] Children { get; set; }

        /// <summary>
        /// 操作参数完整定义
        /// </summary>
        public object Metadata { get; set; }
    }

    /// <summary>
    /// Holds only a display Name and a string Id. Per the summary above, only top-level nodes need
    /// to be linked to users.
    /// </summary>
    public class User
    {
        /// <summary>
        /// 显示名称
        /// </summary>
        public string Name { get; set; }
        public string Id { get; set; }
    }
}

namespace CybeTia.Utility.UI
{
    /// <summary>
    /// JsTreeNode对象
    /// </summary>
    public class JsTreeNode
    {
        /// <summary>
        /// 名称。
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 是否是叶子。
        /// </summary>
        public bool IsLeaf { get; set; }

        /// <summary>
        /// 元数据类型实例。
        /// </summary>
        public object Metadata { get; set; }

        /// <summary>
        /// 子节点。
        /// </summary>
        public JsTreeNode[] Children { get; set; }

        /// <summary>
        /// 图片地址。
        /// </summary>
        public string ImageUrl { get; set; }

        /// <summary>
        /// 节点是否展开。
        /// </summary>
        public bool IsExpand { get; set; }
    }
}

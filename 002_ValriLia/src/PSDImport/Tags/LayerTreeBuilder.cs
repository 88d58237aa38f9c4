/*
 * Builds a layer hierarchy from the flat doc.Layers list, using the divider types that LayerTags
 * sets. It walks the list from last to first with a stack of open child lists. A group layer is
 * appended to the current parent and opens its own list, a closing divider closes the innermost
 * list, and every other layer is appended to the current list. Closing dividers are left out of
 * the tree. Since the walk runs backwards, each sibling list is reversed at the end so siblings
 * keep their order from doc.Layers.
 */
using System;
using System.Collections.Generic;
using ValriLia.PSDImport.Core;

namespace ValriLia.PSDImport.Tags
{
    /// <summary>
    /// PSD 图层树构建器。
    /// <para>
    /// 独立于具体 TreeNode 实现，调用方自行把返回的层级结构翻译成自己的树节点。
    /// 每个 group 的子层放在 <see cref="PsdLayer.Children"/> 中。
    /// </para>
    /// </summary>
    internal static class LayerTreeBuilder
    {
        /// <summary>
        /// 构建图层树并写入 <see cref="PsdDocument.RootLayers"/>。
        /// 每个 group 层的 <see cref="PsdLayer.Children"/> 也会被填充。
        /// </summary>
        public static void Build(PsdDocument doc)
        {
            // The top of the stack is the list that new layers join; an empty stack means they go
            // to roots.
            var groupStack = new List<List<PsdLayer>>();
            var roots      = new List<PsdLayer>();

            // Example trace: Layers [D(3), A, B, G(1)] puts G in roots and opens it, adds B then A
            // to G.Children, and D closes it; after reversal G.Children is [A, B].
            for (int i = doc.Layers.Count - 1; i >= 0; i--)
            {
                var p = doc.Layers[i];

                // group 起点
                if (p.IsGroup)
                {
                    p.Children = new List<PsdLayer>();
                    Append(groupStack, roots, p);
                    groupStack.Add(p.Children);
                }
                // 分组结束分隔符
                else if (p.IsClosingDivider)
                {
                    // A closing divider with no open group is ignored; a group that is never
                    // closed keeps collecting layers until the end.
                    if (groupStack.Count > 0)
                        groupStack.RemoveAt(groupStack.Count - 1);
                }
                else
                {
                    Append(groupStack, roots, p);
                }
            }

            // 逆序遍历得到的兄弟顺序需整体反转。
            ReverseRecursive(roots);
            doc.RootLayers = roots;
        }

        private static void Append(List<List<PsdLayer>> stack, List<PsdLayer> roots, PsdLayer layer)
        {
            if (stack.Count > 0)
                stack[stack.Count - 1].Add(layer);
            else
                roots.Add(layer);
        }

        /// <summary>深度优先反转图层树中每个子列表的兄弟顺序。</summary>
        private static void ReverseRecursive(List<PsdLayer> layers)
        {
            // Reverses in place; recursion depth equals the group nesting depth.
            layers.Reverse();
            foreach (var l in layers)
                if (l.Children != null)
                    ReverseRecursive(l.Children);
        }
    }
}

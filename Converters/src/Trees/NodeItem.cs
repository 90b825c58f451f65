/*
 * Pairs a Windows Forms tree node with a file path so both can be passed around as one object.
 */
using System.Windows.Forms;
using System.Data.OleDb;

namespace Trees
{
    public class NodeItem
    {
        public TreeNode Node;
        public string FilePath;

        public NodeItem(TreeNode treeNode, string filePath)
        {
            this.Node = treeNode;
            this.FilePath = filePath;
        }
    }
}

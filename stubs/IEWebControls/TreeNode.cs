// Stand-in for Microsoft.Web.UI.WebControls.TreeNode of the IE WebControls, which no package registry serves.
// It holds only what TreeNodeMenu uses: the class and its constructor.
namespace Microsoft.Web.UI.WebControls
{
	public class TreeNode
	{
		public TreeNode()
		{
		}
	}
}

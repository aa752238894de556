/*
 * A tree-view node from Microsoft.Web.UI.WebControls that carries one extra string, str_dir, which
 * starts as null.
 */
namespace Zentenor.ExLib.Data
{
	using Microsoft.Web.UI.WebControls;

	public class TreeNodeMenu : TreeNode
	{
		public string str_dir = null;

		public TreeNodeMenu()
		{
		}
	}
}

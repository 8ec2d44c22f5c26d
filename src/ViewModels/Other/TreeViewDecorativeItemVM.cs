/*
 * Tree item that passes its arguments to the base, then sets IsHitTestVisible to false.
 */
namespace PrideTo.IPRecord.Main.ViewModels.Other
{
    public class TreeViewDecorativeItemVM : TreeViewItemVM
    {
        public TreeViewDecorativeItemVM(string name, string imagepath = null, ServerClientVM server = null)
            : base(name, imagepath, server)
        {
            this.IsHitTestVisible = false; 
        }
    }
}

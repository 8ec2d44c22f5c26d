/*
 * Decorative tree item subclass that only passes name, image path and server to its base.
 */
namespace PrideTo.IPRecord.Main.ViewModels.Other
{
    public class TreeViewDecorativeItemUpperVM : TreeViewDecorativeItemVM
    {
        public TreeViewDecorativeItemUpperVM(string name, string imagepath = null, ServerClientVM server = null)
            : base(name, imagepath, server)
        {   
        }
    }
}

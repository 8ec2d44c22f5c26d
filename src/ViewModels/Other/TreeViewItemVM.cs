/*
 * Holds a tree node's display name, image path, owning server and client flag. Each settable
 * property raises a change notification only when the new value differs from the stored one.
 */
namespace PrideTo.IPRecord.Main.ViewModels.Other
{
    public class TreeViewItemVM : ViewModelBaseNoDisposable
    {
        public TreeViewItemVM(string name, string imagepath, ServerClientVM server)
        {
            this.Name = name;
            this.ImageSourcePath = imagepath;
            this.Server = server;
        }

        /// <summary>
        /// Get-only, so the server given to the constructor, possibly null, stays fixed for the
        /// node's lifetime.
        /// </summary>
        public ServerClientVM Server { get; }

        private string name;
        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                // String == compares by value, so assigning an equal string, or null over null,
                // raises no notification.
                if (value == this.name)
                {
                    return;
                }

                this.name = value;

                this.OnPropertyChanged("Name");
            }
        }
        
        private string _imageSourcePath;
        public string ImageSourcePath
        {
            get
            {
                return this._imageSourcePath;
            }
            set
            {
                if (value == this._imageSourcePath)
                {
                    return;
                }

                this._imageSourcePath = value;

                this.OnPropertyChanged("ImageSourcePath");
            }
        }
        
        /// <summary>
        /// The constructor never sets this flag, so every node starts with IsClient false.
        /// </summary>
        private bool _isClient;
        public bool IsClient
        {
            get
            {
                return this._isClient;
            }
            set
            {
                if (value == this._isClient)
                {
                    return;
                }

                this._isClient = value;

                this.OnPropertyChanged("IsClient");
            }
        }
    }
}

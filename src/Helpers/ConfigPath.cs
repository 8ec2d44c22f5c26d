/*
 * Builds and creates a configuration folder under the common application data directory, named
 * from the company and product attributes read through Assembly.GetCallingAssembly. The
 * constructor captures both names, then creates the company folder and the product's Client
 * subfolder if either is missing, granting the built-in Users group Modify rights. Paths are
 * recomputed from the captured names on each access, and FullConfigName joins a file name onto the
 * product folder.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;

namespace PrideTo.IPRecord.Main.Helpers
{
    public class ConfigPath
    {
        private string _companyName;
        private string _productName;

        /// <summary>
        /// Returns an empty string when the attribute is absent; Path.Combine then leaves the
        /// company folder equal to the data directory itself.
        /// </summary>
        private string CompanyName
        {
            get
            {
                object[] attributes = Assembly.GetCallingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                if (attributes.Length == 0) return "";
                return ((AssemblyCompanyAttribute)attributes[0]).Company;
            }
        }

        private string CopyrightHolder
        {
            get
            {
                object[] attributes = Assembly.GetCallingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                if (attributes.Length == 0) return "";
                return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
            }
        }

        private string Description
        {
            get
            {
                object[] attributes = Assembly.GetCallingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                if (attributes.Length == 0) return "";
                return ((AssemblyDescriptionAttribute)attributes[0]).Description;
            }
        }

        private string ProductName
        {
            get
            {
                object[] attributes = Assembly.GetCallingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                if (attributes.Length == 0) return "";
                return ((AssemblyProductAttribute)attributes[0]).Product;
            }
        }

        private string Title
        {
            get
            {
                object[] attributes = Assembly.GetCallingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                if (attributes.Length > 0)
                {
                    var titleAttribute = (AssemblyTitleAttribute)attributes[0];
                    if (titleAttribute.Title.Length > 0) return titleAttribute.Title;
                }
                // When the title is missing or empty, this falls back to the file name of the
                // executing assembly, not the calling one, taken from its CodeBase.
                return System.IO.Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
            }
        }

        private Version Version
        {
            get { return Assembly.GetCallingAssembly().GetName().Version; }
        }

        public ConfigPath() : this(false)
        {
           
        }

        /// <summary>
        /// allUsers only changes the product folder's permissions; a newly created company folder
        /// gets its rule either way.
        /// </summary>
        public ConfigPath(bool allUsers)
        {
            // The names must be stored before CreateFolders runs, because the path properties it
            // uses read these fields.
            _companyName = CompanyName;
            _productName = ProductName;
            CreateFolders(allUsers);
        }

        private static readonly string directory = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

        public string CompanyFolderPath
        {
            get{ return Path.Combine(directory, _companyName); }
        }

        public string ProductFolderPath 
        {
            // "\\Client" is appended by plain concatenation. For example, with company Acme and
            // product Rec the result is <CommonApplicationData>\Acme\Rec\Client.
            get { return Path.Combine(CompanyFolderPath, _productName) + "\\Client"; }
        }

        public string FullConfigName(string fileName)
        {
            return Path.Combine(ProductFolderPath, fileName);
        }

        private void CreateFolders(bool allUsers)
        {
            var security = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
            // Folders that already exist keep their current permissions, because rules are added
            // only when this call creates the folder.
            if (!Directory.Exists(CompanyFolderPath))
            {
                DirectoryInfo directoryInfo = Directory.CreateDirectory(CompanyFolderPath);
                DirectorySecurity directorySecurity = directoryInfo.GetAccessControl();
                // This rule has no inheritance flags, so it covers the company folder itself but
                // not its contents.
                FileSystemAccessRule rule = new FileSystemAccessRule(security, FileSystemRights.Modify, AccessControlType.Allow);
                bool result;
                directorySecurity.ModifyAccessRule(AccessControlModification.Add, rule, out result);
                directoryInfo.SetAccessControl(directorySecurity);
            }
            if (!Directory.Exists(ProductFolderPath))
            {
                var directoryInfo = Directory.CreateDirectory(ProductFolderPath);
                if (allUsers)
                {
                    var directorySecurity = directoryInfo.GetAccessControl();
                    // InheritOnly combined with container and object inheritance makes the rule
                    // apply to files and subfolders created inside the product folder, but not to
                    // the folder itself.
                    var rule = new FileSystemAccessRule(security, FileSystemRights.Modify, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.InheritOnly, AccessControlType.Allow);
                    bool result;
                    directorySecurity.ModifyAccessRule(AccessControlModification.Add, rule, out result);
                    directoryInfo.SetAccessControl(directorySecurity);
                }
            }
        }

        public override string ToString()
        {
            return ProductFolderPath;
        }
    }
}

// Stand-in for the outside library TechnicLibraryManagerPlane (TechnicLibraryManager): a technic
// library kept as one file per technic in a folder.
using System;
using System.IO;
using System.Text;

namespace TechnicLibraryManagerPlane
{
    /// <summary>
    /// 工艺库：每个工艺一个文件
    /// </summary>
    public class TechnicLibraryManager
    {
        /// <summary>
        /// Extension of the technic files.
        /// </summary>
        internal const string TechnicFileExtension = ".technic";

        private static readonly TechnicLibraryManager instance = new TechnicLibraryManager();
        private string folder;

        public static TechnicLibraryManager GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// The library folder; "TechnicLibrary" beside the application until Initialize names another.
        /// </summary>
        internal string Folder
        {
            get { return folder ?? Initialize(null); }
        }

        /// <summary>
        /// Sets the library folder (null: "TechnicLibrary" beside the application) and creates it
        /// when missing.
        /// </summary>
        public string Initialize(string libraryFolder)
        {
            folder = libraryFolder ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TechnicLibrary");
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Writes the technic (a Lua chunk assigning TechnicLibrary_LayerParams) into a new file
        /// of the library; a null name gives a unique one. False when the file cannot be written.
        /// </summary>
        public static bool InsertTechnic(string technic, string name)
        {
            try
            {
                string path = Path.Combine(instance.Folder, (name ?? DateTime.Now.ToString("yyyyMMdd_HHmmss_") + Guid.NewGuid().ToString("N").Substring(0, 8)) + TechnicFileExtension);
                using (var stream = new FileStream(path, FileMode.CreateNew))
                using (var writer = new StreamWriter(stream, new UTF8Encoding(false)))
                {
                    writer.Write(technic);
                }
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}

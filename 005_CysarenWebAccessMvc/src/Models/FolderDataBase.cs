/*
 * Holds the name, display path and item kind shared by FolderData and Scan; the protected
 * constructor allows only derived instances.
 */
using Cysaren.WebAccessMvc.Classes;

namespace Cysaren.WebAccessMvc.Models
{
    public class FolderDataBase
    {
        public ItemData Name { get; set; }

        public ItemData DisplayPath { get; set; }

        public ItemTypes Type { get; set; }

        protected FolderDataBase() { }

        public enum ItemTypes
        {
            File,
            Folder,
            Container
        };
    }
}

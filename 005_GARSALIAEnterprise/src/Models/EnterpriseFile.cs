/*
 * Describes one attached file by id, kind, shown name and file name.
 */
using System;

namespace GARSALIA.Enterprise.Models
{
    public class EnterpriseFile
    {
        public FileType FileType { get; set; }
        public Guid FileId { get; set; }
        public string DisplayName { get; set; }
        public string Filename { get; set; }
    }
}

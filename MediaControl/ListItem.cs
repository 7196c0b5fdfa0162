using System.Collections;
using System.IO;

namespace MediaControl
{
    /// <summary>
    /// Item of an MCML list: a file (Description) with its entries (Items) and the images keyed
    /// by entry (Images).
    /// </summary>
    public class ListItem
    {
        public string Description { get; set; }

        /// <summary>
        /// The title Media Center shows for the file: its name without folder and extension. Both
        /// backslash and '/' end the folder, so Windows paths give the same title on Mono.
        /// </summary>
        public string SimpleDescription
        {
            get
            {
                if (Description == null)
                    return null;
                return Path.GetFileNameWithoutExtension(Description.Substring(Description.LastIndexOfAny(new char[] { '\\', '/' }) + 1));
            }
        }

        public ArrayList Items { get; set; }

        public Hashtable Images { get; set; }
    }
}

using System;
using System.Drawing;
using Grasshopper.Kernel;

namespace Models
{
    /// <summary>
    /// Assembly-level metadata Grasshopper shows for this plugin library.
    /// </summary>
    public class ModelsInfo : GH_AssemblyInfo
    {
        public override string Name
        {
            get
            {
                return "Models";
            }
        }
        public override Bitmap Icon
        {
            get
            {
                //Return a 24x24 pixel bitmap to represent this GHA library.
                return null;
            }
        }
        public override string Description
        {
            get
            {
                //Return a short string describing the purpose of this GHA library.
                return "";
            }
        }
        public override Guid Id
        {
            get
            {
                // Identifies the library to Grasshopper; changing it makes it appear as a
                // different plugin.
                return new Guid("396073F6-436E-4A61-9C36-FD9631155EB7");
            }
        }

        public override string AuthorName
        {
            get
            {
                //Return a string identifying you or your company.
                return "";
            }
        }
        public override string AuthorContact
        {
            get
            {
                //Return a string representing your preferred contact details.
                return "";
            }
        }
    }
}
